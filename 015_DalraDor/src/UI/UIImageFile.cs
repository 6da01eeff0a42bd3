/*
 * Wraps one AtxImage read through the FileManager singleton with the "IMAGE" argument; Dispose
 * releases it and clears the reference.
 */
using UnityEngine;
using DalraDor.File;

namespace DalraDor.UI
{
	public class UIImageFile : IImageFileUI
	{
		protected AtxImage _AtxFile;
		public AtxImage ImageFile => _AtxFile;

		public string BaseName { get; protected set; }

		public void Dispose()
		{
			_AtxFile?.Dispose();
			_AtxFile = null;
		}

		public bool LoadImage(string filename)
		{
			var atx = LoadAtxImage(filename);
			if (atx == null)
			{
				return false;
			}

			BaseName = filename;
			_AtxFile = atx;

			return true;
		}

		/// <summary>
		/// Virtual, so a subclass can read the image another way; a null result makes LoadImage
		/// return false and leaves BaseName and the current image as they were.
		/// </summary>
		protected virtual AtxImage LoadAtxImage(string filename)
		{
			var fileManager = SingletonClass<FileManager>.Instance;
			return fileManager.ReadAtxImage("IMAGE", filename);
		}
	}
}
