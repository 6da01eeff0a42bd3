namespace DalraDor
{
	/// <summary>
	/// One material of an ATX mesh: the texture and the blend mode its blocks are drawn with.
	/// </summary>
	public class AtxMaretialInfo
	{
		public int textureNo { get; private set; }
		public string blendMode { get; private set; }

		public AtxMaretialInfo(int textureNo, string blendMode)
		{
			this.textureNo = textureNo;
			this.blendMode = blendMode;
		}

		internal bool IsSame(LayoutInfo.BlockInfo block)
		{
			return block.textureNo == textureNo && block.blendMode == blendMode;
		}
	}
}
