/*
 * Enums that classify layer sets, display targets, camera kinds and layer types. Each starts with
 * Unknown, so a default value of 0 reads as Unknown.
 */
namespace DalraDor
{
	public enum LayerSetType
	{
		Unknown,
		Visual2D,
		Visual3D,
		Novel,
		UI,
		Fes,
	}

	public enum DisplayTargetType
	{
		Unknown,
		Plane,
		LayerSet2D,
		LayerSet3D,
	}

	public enum CameraType
	{
		Unknown,
		Camera,
		RenderCamera,
	}

	/// <summary>
	/// The blank lines split the members into layers, planes, graphics, text, camera, and mask or
	/// model.
	/// </summary>
	public enum LayerType
	{
		Unknown,

		Layer,
		NovelLayer,

		Plane,
		ColorPlane,
		PlaneBase,
		CapturePlane,
		VideoPlane,
		RenderTexturePlane,
		ImagePlane,
		EplPlane,
		EfkPlane,
		EfkPlane3D,
		EmotePlane,

		Graphic,
		AtxGraphic,

		Text,
		Vram,

		Camera,

		Mask,
		Model,
	}
}
