/*
 * Loads images through FileManager under the "IMAGE" tag and wraps each one in a LuaImage
 * registered with IDs from the Image base number.
 */
using DalraDor;
using DalraDor.File;
using UnityEngine;
using MoonSharp.Interpreter;

namespace DalraDor.Script
{
	#region LuaImageManager

	[MoonSharpUserData]
	public class LuaImageManager : LuaManagerBase<AtxImage>
	{
		public LuaImageManager()
		{
			SetBaseID( BaseNumber.Image );
		}

		public LuaImage load( string fileName )
		{
			var atxImage = FileManager.Instance.ReadAtxImage( "IMAGE", fileName, true );
			LuaImage image = null;
			if( atxImage != null ) {
				image = new LuaImage();
				CreateObject( image, atxImage );
			}
			// Every attempt is logged as OK or NG; a file that cannot be read returns null and
			// creates no wrapper.
			var result = atxImage == null ? "NG" : "OK";
			DalraDor.Log( $"luaImage.load {fileName} {result}" );
			return image;
		}
	}

	#endregion
}
