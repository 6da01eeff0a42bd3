/*
 * Exposes the assets of a Unity AssetBundle as a folder tree. Opening fills fileList, which maps
 * each lowercased folder path to the file names in it; paths are relative to a base folder
 * detected from the asset names, with "" as the root. Every lookup and listing works on that map,
 * and only FileAssetBundle touches the bundle itself. Names missing an extension are also tried
 * with ".bytes" added. The bundle is unloaded on the captured main thread when the package is
 * finalized.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

#pragma warning disable

namespace DalraDor.File
{
	public class PackageAssetBundle : Package
	{
		AssetBundle currentAssetBundle = null;
		readonly System.Threading.SynchronizationContext mainContext = System.Threading.SynchronizationContext.Current;

		Dictionary<string, HashSet<string>> fileList = new();

		string baseFolder = "";

		public PackageAssetBundle()
		{
			packageType = PackageType.AssetBundle;
		}

		/// <summary>
		/// The finalizer has the main thread that made the package unload the bundle together with
		/// every object loaded from it.
		/// </summary>
		~PackageAssetBundle()
		{
			if ( currentAssetBundle != null && mainContext != null )
			{
				mainContext.Post( _ => currentAssetBundle.Unload( true ), null );
			}
		}

		public override void OpenPackageCallback( Action<bool> callback, string path, string password = null )
		{
			// Loads asynchronously; indexing and the callback run in the completed event, and a
			// null bundle reaches OpenPackage and yields false.
			var req = AssetBundle.LoadFromFileAsync( path );
			req.completed += handler =>
			{
				if ( handler is AssetBundleCreateRequest request )
				{
					var result = OpenPackage( request.assetBundle, path, password );
					callback.Invoke( result );
				}
			};
		}

		public override bool OpenPackage( string path, string password = null )
		{
			var assetBundle = AssetBundle.LoadFromFile( path );

			return OpenPackage( assetBundle, path, password );
		}

		private bool OpenPackage( AssetBundle assetBundle, string path, string password )
		{
			if ( assetBundle == null )
			{
				return false;
			}

			currentAssetBundle = assetBundle;
			if ( !fileList.ContainsKey( "" ) )
			{
				fileList.Add( "", new() );
			}

			var fileArr = assetBundle.GetAllAssetNames();
			foreach ( var asset in fileArr )
			{
				var fixAsset = asset.ToLower();
				var dir = System.IO.Path.GetDirectoryName( fixAsset );
				dir = dir.Replace( '\\', '/' );

				// The base folder is fixed by the first asset whose folder has at least two
				// segments: "assets/data/ui/icon.png" gives "assets/data/", and its folder becomes
				// "ui". Later assets lose that many leading characters without a prefix check, and
				// a folder no longer than the base, such as "assets/data", maps to the root.
				if ( baseFolder.Length == 0 )
				{
					var dirArr = dir.Split( '/' );
					if ( dirArr.Length >= 2 )
					{
						baseFolder = dirArr[0] + "/" + dirArr[1] + "/";
					}
				}

				if ( baseFolder.Length > 0 )
				{
					if ( dir.Length > baseFolder.Length )
					{
						dir = dir.Remove( 0, baseFolder.Length );
					}
					else
					{
						dir = "";
					}
				}

				MakeFolder( dir );
				var filename = System.IO.Path.GetFileName( fixAsset );
				var list = fileList[dir];
				list.Add( System.IO.Path.GetFileName( filename ) );
			}

			// Read after indexing so GetFile can find "@version.txt" at the root or in any
			// subfolder; int.Parse throws if the text is not a number.
			var versionFile = GetFile( "@version.txt", true );
			if ( versionFile != null )
			{
				var verStr = versionFile.ReadString();
				Version = int.Parse( verStr );
			}

			return true;
		}

		/// <summary>
		/// Adds each prefix of a path as a key, so "ui/icon/big" adds "ui", "ui/icon" and
		/// "ui/icon/big"; GetSearchFolderList relies on this to find nested folders.
		/// </summary>
		private void MakeFolder( string dir )
		{
			var arr = dir.Split( '/' );
			for ( int i = 0; i < arr.Length; i++ )
			{
				var folder = arr[0];
				for ( int j = 1; j <= i; j++ ) folder += "/" + arr[j];
				if ( !fileList.ContainsKey( folder ) )
				{
					fileList.Add( folder, new() );
				}
			}
		}

		public override File GetFile( string name, bool searchChild = true )
		{
			var dir = System.IO.Path.GetDirectoryName( name );
			dir = dir.Replace( '\\', '/' );
			var filename = System.IO.Path.GetFileName( name );

			return GetFile( dir, filename, searchChild );
		}

		public override File GetFile( string dir, string filename, bool searchChild = true )
		{
			dir = dir.ToLower();
			filename = filename.ToLower();

			// The ref overload may append ".bytes", so filename becomes the name actually stored:
			// "config" is found as "config.bytes".
			if ( !IsExist( dir, ref filename, searchChild ) )
				return null;

			var arr = GetSearchFolderList( dir, searchChild );
			foreach ( var data in arr )
			{
				var list = fileList[data];
				if ( list.Contains( filename ) )
				{
					if ( string.IsNullOrEmpty( data ) )
					{
						// Stored keys are relative, so the bundle's asset name is rebuilt by
						// putting baseFolder back in front.
						var path = baseFolder + filename;
						return new FileAssetBundle( path, currentAssetBundle, packageType );
					}
					else
					{
						var path = baseFolder + data + "/" + filename;
						return new FileAssetBundle( path, currentAssetBundle, packageType );
					}
				}
			}

			return null;
		}

		public override bool IsExist( string name, bool searchChild = true )
		{
			var dir = System.IO.Path.GetDirectoryName( name );
			dir = dir.Replace( '\\', '/' );
			var filename = System.IO.Path.GetFileName( name );

			return IsExist( dir, filename, searchChild );
		}

		public override bool IsExist( string dir, string file, bool searchChild = true )
		{
			dir = dir.ToLower();
			file = file.ToLower();
			var arr = GetSearchFolderList( dir, searchChild );
			foreach ( var data in arr )
			{
				var list = fileList[data];
				if ( list.Contains( file ) )
				{
					return true;
				}
			}

			// A name that misses is retried once with ".bytes"; a name already ending in it stops
			// the recursion.
			if ( !file.EndsWith( ".bytes" ) )
			{
				file += ".bytes";
				return IsExist( dir, file, searchChild );
			}

			return false;
		}

		private bool IsExist( string dir, ref string file, bool searchChild = true )
		{
			dir = dir.ToLower();
			file = file.ToLower();
			var arr = GetSearchFolderList( dir, searchChild );
			foreach ( var data in arr )
			{
				var list = fileList[data];
				if ( list.Contains( file ) )
				{
					return true;
				}
			}

			if ( !file.EndsWith( ".bytes" ) )
			{
				file += ".bytes";
				return IsExist( dir, ref file, searchChild );
			}

			return false;
		}

		/// <summary>
		/// Returns dir itself, then, when searchChild is set, every key under dir + "/"; for the
		/// root "" that is every other folder. An unknown dir gives an empty list, and subfolders
		/// come in the dictionary's key order.
		/// </summary>
		private List<string> GetSearchFolderList( string dir, bool searchChild )
		{
			var arr = new List<string>();
			if ( fileList.ContainsKey( dir ) )
			{
				arr.Add( dir );
				if ( searchChild )
				{
					var basePath = dir;

					if ( dir != "" )
						basePath += "/";

					var baseCount = basePath.Length;

					foreach ( var data in fileList.Keys )
					{
						if ( data.Length > baseCount )
						{
							if ( data.StartsWith( basePath ) )
							{
								arr.Add( data );
							}
						}
					}
				}
			}

			return arr;
		}

		/// <summary>
		/// Names are relative to dir: with dir "ui", file "a.png" in "ui/icon" comes out as
		/// "icon/a.png".
		/// </summary>
		public override HashSet<string> GetFileList( string dir, bool searchChild )
		{
			dir = dir.ToLower();
			HashSet<string> result = new();
			var arr = GetSearchFolderList( dir, searchChild );
			var dirLen = dir.Length;
			foreach ( var data in arr )
			{
				var head = "";

				if ( dirLen > 0 && data.Length > dirLen )
				{
					head = data.Remove( 0, dirLen + 1 );
				}

				if ( head.Length > 0 )
					head += "/";

				foreach ( var subData in fileList[data] )
				{
					result.Add( head + subData );
				}
			}

			return result;
		}

		public override HashSet<string> GetDirectoryList( string dir, bool searchChild )
		{
			HashSet<string> result = new();
			dir = dir.ToLower();
			// Always collects all descendants, then keeps only single-segment paths when
			// searchChild is false: with dir "ui" and folders "ui/icon" and "ui/icon/big" it gives
			// "icon", or both "icon" and "icon/big".
			var arr = GetSearchFolderList( dir, true );
			var baseLen = dir.Length > 0 ? dir.Length + 1 : 0;

			foreach ( var data in arr )
			{
				if ( data.Length <= baseLen ) continue;
				var list = data.Remove( 0, baseLen ).Split( '/' );

				if ( searchChild )
				{
					if ( list.Length >= 1 )
					{
						result.Add( string.Join( "/", list, 0, list.Length ) );
					}
				}
				else
				{
					if ( list.Length == 1 )
					{
						result.Add( list[0] );
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Bundles carry no timestamps here, so DateTime.MinValue is returned; PackageManager also
		/// uses that value for a file that was not found.
		/// </summary>
		public override DateTime GetFileTime( string name, bool searchChild = true )
		{
			return DateTime.MinValue;
		}

		public override DateTime GetFileTime( string dir, string filename, bool searchChild = true )
		{
			return DateTime.MinValue;
		}
	}
}
