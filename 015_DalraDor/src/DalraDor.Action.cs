namespace DalraDor
{
	/// <summary>
	/// Kind of layer set a layer belongs to.
	/// </summary>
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

	/// <summary>
	/// Distinguishes a plain camera from one that renders to a target.
	/// </summary>
	public enum CameraType
	{
		Unknown,
		Camera,
		RenderCamera,
	}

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
	}

	public enum SoundType
	{
		Bgm,
		Se,
		Pcm,
	}

	/// <summary>
	/// Values 0 to 9 are sequential; Cam is pinned at 10 so it stays fixed if entries are added.
	/// </summary>
	public enum GraphicType
	{
		Bg = 0,
		Cg,
		Eg,
		Fg,
		Fw,
		Pl,
		Md,
		Mpl,
		Fmpl,
		Epl,

		Cam = 10,
	}
}
