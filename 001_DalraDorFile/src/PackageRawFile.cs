/*
 * Serves files straight from a disk folder. OpenPackage only records the root in Folder, and every
 * lookup builds paths as Folder + "/" + relative path and checks the file system at call time, so
 * files added later are seen. Lookups under a directory walk it, and when searchChild is set all
 * its subdirectories depth first, returning the first folder that holds the name.
 */
using System;
using System.Collections.Generic;
using System.IO;

#pragma warning disable

namespace DalraDor.File
{
	public class PackageRawFile : Package
	{
		string Folder;

		public PackageRawFile()
		{
			packageType = PackageType.RawFile;
			// Highest possible version, so PackageManager's descending sort puts loose files
			// before packages.
			Version = int.MaxValue;
		}

		/// <summary>
		/// The path is not checked; a missing folder just makes later lookups fail.
		/// </summary>
		public override bool OpenPackage( string path, string password = null )
		{
			Folder = path;

			return true;
		}

		public override File GetFile( string name, bool searchChild = true )
		{
			var dir = Path.GetDirectoryName( name );
			dir = dir.Replace( '\\', '/' );
			var filename = Path.GetFileName( name );

			return GetFile( dir, filename, searchChild );
		}

		public override File GetFile( string dir, string filename, bool searchChild = true )
		{
			var arr = new List<string>();

			GetSearchFolderList( dir, searchChild, ref arr );

			foreach ( var data in arr )
			{
				var fullPath = Folder + "/" + data + "/" + filename;
				if ( System.IO.File.Exists( fullPath ) )
				{
					// FileRaw gets the containing folder and the file name separately: with Folder
					// "/d" and "ui/a.png" found in "ui/icon", that is "/d/ui/icon" and "a.png".
					fullPath = Folder + "/" + data;
					File newFile = new FileRaw( fullPath, filename, packageType );
					return newFile;
				}
				else
				{
					continue;
				}
			}

			return null;
		}

		/// <summary>
		/// Checks only Folder/name; unlike GetFile it does not look in subfolders, whatever
		/// searchChild says.
		/// </summary>
		public override bool IsExist( string name, bool searchChild = true )
		{
			var fullPath = Folder + "/" + name;

			return System.IO.File.Exists( fullPath );
		}

		public override bool IsExist( string dir, string file, bool searchChild = true )
		{
			var arr = new List<string>();
			GetSearchFolderList( dir, searchChild, ref arr );

			foreach ( var data in arr )
			{
				var fullPath = Folder + "/" + data + "/" + file;

				if ( System.IO.File.Exists( fullPath ) )
					return true;
			}

			return false;
		}

		/// <summary>
		/// Adds dir, then, if searchChild is set, each subdirectory recursively in enumeration
		/// order; a missing dir adds nothing.
		/// </summary>
		private void GetSearchFolderList( string dir, bool searchChild, ref List<string> arr )
		{
			var fullPath = Folder + "/" + dir;

			if ( Directory.Exists( fullPath ) )
			{
				arr.Add( dir );
				if ( searchChild )
				{
					var list = Directory.EnumerateDirectories( fullPath );
					foreach ( var data in list )
					{
						GetSearchFolderList( dir + "/" + Path.GetFileName( data ), searchChild, ref arr );
					}
				}
				else
				{
					return;
				}
			}
			else
			{
				return;
			}
		}

		/// <summary>
		/// With childOnly false it adds dir and every descendant; with true, it adds dir and its
		/// direct children only. Paths stay relative to Folder: with Folder "/d" and dir "ui", the
		/// entry "/d/ui/icon" loses its first 6 characters ("/d/ui/") and becomes "ui/icon".
		/// </summary>
		private void GetChildDirectoryList( string dir, ref List<string> list, bool childOnly )
		{
			string fullPath;
			if ( string.IsNullOrEmpty( dir ) )
			{
				fullPath = Folder ?? "";
			}
			else
			{
				fullPath = Folder + "/" + dir;
			}

			if ( !Directory.Exists( fullPath ) )
			{
				return;
			}

			list.Add( dir.Replace( '\\', '/' ) );

			var folderCount = fullPath.Length + 1;
			var dirs = Directory.EnumerateDirectories( fullPath );

			foreach ( var data in dirs )
			{
				string subDir;
				if ( string.IsNullOrEmpty( dir ) )
				{
					subDir = data.Remove( 0, folderCount );
				}
				else
				{
					subDir = dir + "/" + data.Remove( 0, folderCount );
				}

				if ( !childOnly )
				{
					GetChildDirectoryList( subDir, ref list, false );
				}
				else
				{
					list.Add( subDir.Replace( '\\', '/' ) );
				}
			}
		}

		public override HashSet<string> GetFileList( string dir, bool searchChild )
		{
			HashSet<string> result = new();
			List<string> dirList = new();

			if ( searchChild )
			{
				// searchChild is true here, so childOnly is false and the whole tree under dir is
				// listed.
				GetChildDirectoryList( dir, ref dirList, !searchChild );
			}
			else
			{
				var path = Folder + "/" + dir;
				if ( Directory.Exists( path ) )
				{
					dirList.Add( dir );
				}
			}

			var dirLen = dir.Length;
			foreach ( var data in dirList )
			{
				var path = Folder + "/" + data;

				var fileArr = Directory.GetFiles( path );
				var subDir = "";

				// With dir "ui", a file in "ui/icon" is listed as "icon/<name>".
				if ( dirLen > 0 && data.Length > dirLen )
				{
					subDir = data.Remove( 0, dirLen + 1 );
				}

				if ( subDir.Length > 0 )
					subDir += "/";

				foreach ( var subData in fileArr )
				{
					// Only the file name is lowercased; the folder prefix keeps its case from dir
					// and the disk.
					var filename = System.IO.Path.GetFileName( subData ).ToLower();
					result.Add( subDir + filename );
				}
			}

			return result;
		}

		public override HashSet<string> GetDirectoryList( string dir, bool searchChild )
		{
			HashSet<string> result = new();
			List<string> dirList = new();

			GetChildDirectoryList( dir, ref dirList, !searchChild );

			foreach ( var data in dirList )
			{
				// Results are relative to dir; with searchChild false only direct children count.
				if ( dir.Length > 0 && data.Length <= dir.Length )
					continue;
				var rel = dir.Length > 0 ? data.Remove( 0, dir.Length + 1 ) : data;
				if ( rel.Length == 0 )
					continue;
				var list = rel.Split( '/' );

				if ( searchChild )
				{
					result.Add( rel );
				}
				else
				{
					if ( list.Length == 1 )
					{
						result.Add( rel );
					}
				}
			}

			return result;
		}

		public override DateTime GetFileTime( string name, bool searchChild = true )
		{
			var dir = Path.GetDirectoryName( name );
			dir = dir.Replace( '\\', '/' );
			var filename = Path.GetFileName( name );

			return GetFileTime( dir, filename, searchChild );
		}

		/// <summary>
		/// Uses the same search as GetFile; the time is the local last-write time of the first
		/// match, or MinValue if there is none.
		/// </summary>
		public override DateTime GetFileTime( string dir, string filename, bool searchChild = true )
		{
			var arr = new List<string>();

			GetSearchFolderList( dir, searchChild, ref arr );

			foreach ( var data in arr )
			{
				var fullPath = Folder + "/" + data + "/" + filename;
				if ( System.IO.File.Exists( fullPath ) )
				{
					fullPath = Folder + "/" + data;
					FileRaw newFile = new FileRaw( fullPath, filename, packageType );
					var nativeFullPath = newFile.ToFullPath();
					return System.IO.File.GetLastWriteTime( nativeFullPath );
				}
				else
				{
					continue;
				}
			}

			return DateTime.MinValue;
		}
	}
}
