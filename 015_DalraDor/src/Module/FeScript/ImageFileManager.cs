/*
 * Caches loaded atlas images under their lowercased file name and records which player loaded each
 * one. Entries can then be released one at a time or all together for a player. Per-frame bounding
 * boxes are computed once and stored with each entry. ReadAtxImage lowercases its name, but
 * GetAtxImage, ReleaseAtxImage and GetBoundingBox look the name up exactly as given. Those three
 * therefore find an entry only when passed the lowercase form.
 */
using System.Collections.Generic;
using DalraDor;
using static DalraDor.Module.ModuleFeScript;
using UnityEngine;

namespace DalraDor.Module.FeScript
{
	/// <summary>
	/// ロードした画像の管理クラス
	/// </summary>
	internal class ImageFileManager : SingletonClass<ImageFileManager>
	{
		class FileInfo
		{
			public	FeScriptPlayer			player;
			public	AtxImage				image;
			public	Dictionary<int, Rect>	boundingBox = new Dictionary<int, Rect>();

			public FileInfo( FeScriptPlayer player, AtxImage image )
			{
				this.player	= player;
				this.image	= image;
			}

			public Rect GetBoundingBox( int id )
			{
				if( !this.boundingBox.ContainsKey( id ) ) {
					return Rect.zero;
				}
				return this.boundingBox[ id ];
			}

			public void AddBoundingBox( int id, Rect rect )
			{
				if( !this.boundingBox.ContainsKey( id ) ) {
					this.boundingBox.Add( id, rect );
				} else {
					this.boundingBox[ id ] = rect;
				}
			}
		}

		private Dictionary<string, FileInfo> imageMap = new Dictionary<string, FileInfo>();
	
		/// <summary>
		/// 画像を読みこむ
		/// </summary>
		/// <param name="filename">ファイル名</param>
		/// <returns>ロードした画像</returns>
		public AtxImage ReadAtxImage( FeScriptPlayer player, string filename )
		{
			// The null-conditional keeps a null name as null, which is rejected on the next line.
			filename = filename?.ToLower();

			if( filename == null ) {
				return null;
			}
			// On a cache hit the first loader stays the owner, so only that player's Release frees
			// the image.
			if( this.imageMap.ContainsKey( filename ) ) {
				return this.imageMap[ filename ].image;
			}

			AtxImage    image = ModuleFeScript.FeScript.LoadImage( filename );
			// A failed load is not cached, so the next call tries the load again.
			if( image == null ) {
				return null;
			}

			FileInfo    info = new FileInfo( player, image );
			this.imageMap.Add( filename, info );

			return image;
		}

		/// <summary>
		/// 画像を取得する
		/// </summary>
		/// <param name="filename">ファイル名</param>
		/// <returns>ロードした画像</returns>
		public AtxImage GetAtxImage( string filename)
		{
			if( !this.imageMap.ContainsKey( filename ) ) {
				return null;
			}
			return this.imageMap[ filename ].image;
		}

		/// <summary>
		/// 指定した画像を解放する
		/// </summary>
		/// <param name="filename">解放する画像ファイル</param>
		public void ReleaseAtxImage( string filename )
		{
			if( !this.imageMap.ContainsKey( filename ) ) {
				return;
			}

			ModuleFeScript.FeScript.ReleaseImage( filename );
			this.imageMap.Remove( filename );
		}

		/// <summary>
		/// 指定したPlayerが持つ画像を解放
		/// </summary>
		public void Release( FeScriptPlayer player )
		{
			List<string>    list = new List<string>();

			foreach( KeyValuePair<string, FileInfo> pair in this.imageMap ) {
				if( pair.Value.player == player ) {
					list.Add( pair.Key );
					// Each image is released during the scan, but its key is removed only
					// afterwards, because a Dictionary cannot be changed while it is being
					// enumerated.
					ModuleFeScript.FeScript.ReleaseImage( pair.Key );
				}
			}

			foreach( string s in list ) {
				this.imageMap.Remove( s );
			}
		}

		/// <summary>
		/// ファイル表示サイズを取得 and BoundingBox をつくる
		/// </summary>
		public Rect GetBoundingBox( string filename, int id )
		{
			if( !this.imageMap.ContainsKey( filename ) ) {
				return Rect.zero;
			}

			Rect	rect = this.imageMap[ filename ].GetBoundingBox( id );
			// Rect.zero marks "not yet computed", so a frame whose real box is zero is recomputed
			// on every call.
			if( rect == Rect.zero ) {
				// 存在してなかったので、つくります
				AtxFileInfoUnity	info = new AtxFileInfoUnity( this.GetAtxImage( filename ), filename, id, null, false ); 
				info.LoadInfo();
				rect = info.BoundingBox;
				this.imageMap[ filename ].AddBoundingBox( id, rect );
			}
			return rect;
		}
	}
}
