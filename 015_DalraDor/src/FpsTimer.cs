namespace DalraDor
{
	/// <summary>
	/// フレームを数える
	/// </summary>
	public class FpsTimer
	{
		/// <summary>Update が呼ばれた回数</summary>
		public uint Frame { get; private set; }

		public void Update()
		{
			Frame++;
		}
	}
}
