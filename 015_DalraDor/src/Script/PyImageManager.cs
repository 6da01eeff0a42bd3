/*
 * Reads an AtxImage from the "IMAGE" category through FileManager. It wraps the image in a PyImage
 * only when the read succeeds, and it logs OK or NG, returning null on failure.
 */
using DalraDor;
using DalraDor.File;

namespace DalraDor.Script
{
	/// <summary>
	/// LUA側で動作する、Image管理クラス
	/// </summary>
	public class PyImageManager : PyManagerBase<AtxImage>
	{
		public PyImageManager()
		{
			SetBaseID(BaseNumber.Image);
		}

		public PyImage load(string fileName)
		{
			var tempImage = SingletonClass<FileManager>.Instance.ReadAtxImage("IMAGE", fileName, true);
			PyImage pyImage = null;
			if (tempImage != null)
			{
				pyImage = new PyImage();
				CreateObject(pyImage, tempImage);
			}

			var isResult = (tempImage == null) ? "NG" : "OK";
			DalraDor.Log("pyImage.load " + fileName + " " + isResult);
			return pyImage;
		}
	}
}
