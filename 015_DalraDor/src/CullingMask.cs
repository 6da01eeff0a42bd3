/*
 * Names Unity layer indices and turns each into a culling bit by shifting 1 left by the index;
 * DefaultMask joins bits 0, 1, 2, 4 and 5, giving 55.
 */
namespace DalraDor
{
	public class CullingMask
	{
		public enum Layer
		{
			Default = 0,
			TransparentFX = 1,
			IgnoreRaycast = 2,
			Water = 4,
			UI = 5,
			BlurFlow01 = 8,
			BlurFlow02 = 9,
			BlurFlow03 = 10,
			AtxComposite = 11,
			EfkRender1 = 26,
			EfkRender2 = 27,
			EfkRender3 = 28,
			EfkRender4 = 29
		}

		public static int DefaultMask = GetMask(Layer.Default) | GetMask(Layer.TransparentFX) | GetMask(Layer.IgnoreRaycast)
			| GetMask(Layer.Water) | GetMask(Layer.UI);

		public static int GetMask(Layer layer)
		{
			return 1 << (int)layer;
		}
	}
}
