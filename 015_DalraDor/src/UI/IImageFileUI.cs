/*
 * Wraps an AtxImage and a base name. LoadImage takes a filename and returns a bool.
 */
namespace DalraDor.UI
{
	public interface IImageFileUI
	{
		AtxImage ImageFile { get; }
		string BaseName { get; }

		void Dispose();
		bool LoadImage(string filename);
	}
}
