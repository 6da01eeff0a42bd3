/*
 * Holds CsVram objects by key. Update advances each one, and ImmediatelyUpdate also renders their
 * dirty tiles at once.
 */
namespace DalraDor
{
	public class VramManager : KeyManager<VramManager, CsVram>
	{
		public CsVram GetDefault(CsPlane plane)
		{
			return DalraDor.Instance.SystemData.CurrentVram;
		}

		public void Update()
		{
			foreach(var item in objectList)
			{
				item.Value.Update();
			}
		}

		public void ImmediatelyUpdate()
		{
			foreach (var item in objectList)
			{
				var vram = item.Value;
				// Update runs first, so dirty tiles are active before ImmediatelyUpdate renders
				// the active cameras.
				vram.Update();
				vram.ImmediatelyUpdate();
			}
		}
	}
}
