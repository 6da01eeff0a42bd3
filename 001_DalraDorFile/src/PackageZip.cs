/*
 * Exposes the files of a zip archive, read with SharpZipLib, as a folder tree. OpenPackage walks
 * every entry once and fills fileList, which maps each lowercased '/'-separated folder (root "")
 * to its file names; lookups and listings use only this map. To read or date an entry, ToZipPath
 * turns a key back into the archive's own separator, which is taken from the entry names. Contents
 * are copied into memory as FileMem, and the archive stays open until it is reopened or the
 * package is finalized.
 */
using System;
using System.Collections.Generic;
using System.IO;

#pragma warning disable

namespace DalraDor.File
{
	public class PackageZip : Package
	{
		/// <summary>
		/// The separator seen in the entry names, set by the first entry containing '\' or '/';
		/// ToZipPath uses it to rebuild entry names.
		/// </summary>
		char zipFolderSeparatorChar;
		ICSharpCode.SharpZipLib.Zip.ZipFile zipFile = null;
		Dictionary<string, HashSet<string>> fileList = new();

		bool changeZipFolderSeparator = false;

		public PackageZip()
		{
			packageType = PackageType.Zip;
		}

		public override bool OpenPackage( string path, string password = null )
		{
			if ( zipFile != null )
			{
				zipFile.Close();
				zipFile = null;
			}

			packageName = path;

			zipFile = new( path );

			if ( zipFile != null )
			{
				if ( password != null )
				{
					zipFile.Password = password;
				}

				if ( !fileList.ContainsKey( "" ) )
				{
					fileList.Add( "", new() );
				}

				foreach ( ICSharpCode.SharpZipLib.Zip.ZipEntry data in zipFile )
				{
					if ( data.IsDirectory )
						continue;

					// Entry "UI\Icon.png" becomes "ui/icon.png" and is stored as "icon.png" under
					// folder "ui"; an entry at the top level gives folder "".
					var fixName = NormalizePath( data.Name );

					var dir = NormalizePath( Path.GetDirectoryName( fixName ) );

					if ( !changeZipFolderSeparator )
					{
						if ( data.Name.IndexOf( '\\' ) >= 0 )
						{
							changeZipFolderSeparator = true;
							zipFolderSeparatorChar = '\\';
						}
						else if ( data.Name.IndexOf( '/' ) >= 0 )
						{
							changeZipFolderSeparator = true;
							zipFolderSeparatorChar = '/';
						}
					}

					MakeFolder( dir );
					var list = fileList[dir];
					list.Add( NormalizePath( Path.GetFileName( fixName ) ) );
				}
			}

			// Read after indexing so GetFile can find "@version" at the root or in any subfolder;
			// int.Parse throws on non-numeric text.
			var versionFile = GetFile( "@version", true );
			if ( versionFile != null )
			{
				var verStr = versionFile.ReadString();
				Version = int.Parse( verStr );
			}

			return zipFile != null;
		}

		/// <summary>
		/// Adds each prefix of dir as a key, so "a/b/c" adds "a", "a/b" and "a/b/c".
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

		~PackageZip()
		{
			if ( zipFile != null )
			{
				zipFile.Close();
				zipFile = null;
			}
		}

		public override File GetFile( string name, bool searchChild = true )
		{
			var dir = NormalizePath( Path.GetDirectoryName( name ) );
			var filename = NormalizePath( Path.GetFileName( name ) );

			return GetFile( dir, filename, searchChild );
		}

		/// <summary>
		/// Keys are lowercase with '/', so dir and filename must already be in that form; the
		/// one-argument overload prepares them with NormalizePath.
		/// </summary>
		public override File GetFile( string dir, string filename, bool searchChild = true )
		{
			if ( zipFile == null )
				return null;

			var arr = GetSearchFolderList( dir, searchChild );
			foreach ( var data in arr )
			{
				if ( fileList.ContainsKey( data ) )
				{
					var list = fileList[data];
					if ( list.Contains( filename ) )
					{
						string path;
						if ( string.IsNullOrEmpty( data ) )
						{
							path = ToZipPath( filename ?? "" );
						}
						else
						{
							path = ToZipPath( data + "/" + filename );
						}

						// With the archive's separator '\', folder "ui" and file "icon.png" look
						// up entry "ui\icon.png"; a null entry ends the search.
						var zipEntry = zipFile.GetEntry( path );
						if ( zipEntry == null )
							return null;

						File result = null;
						var stream = zipFile.GetInputStream( zipEntry );
						if ( stream != null )
						{
							var reader = new BinaryReader( stream );
							// The whole entry is read into memory, and Size is cast to int, so
							// entries must fit in that range.
							var fileContent = reader.ReadBytes( (int)zipEntry.Size );
							result = new FileMem( filename, fileContent, packageType );

							reader.Close();
						}

						return result;
					}
				}
			}

			return null;
		}

		public override bool IsExist( string name, bool searchChild = true )
		{
			var dir = NormalizePath( Path.GetDirectoryName( name ) );
			var filename = NormalizePath( Path.GetFileName( name ) );

			return IsExist( dir, filename, searchChild );
		}

		/// <summary>
		/// Lowercases but does not convert backslashes, so dir must already use '/'.
		/// </summary>
		public override bool IsExist( string dir, string file, bool searchChild = true )
		{
			dir = dir.ToLower();
			file = file.ToLower();
			var arr = GetSearchFolderList( dir, searchChild );
			foreach ( var data in arr )
			{
				var list = fileList[data];
				if ( list.Contains( file ) )
					return true;
			}

			return false;
		}

		/// <summary>
		/// Returns dir, then, with searchChild, every key under dir + "/"; an unknown dir yields an
		/// empty list.
		/// </summary>
		private List<string> GetSearchFolderList( string dir, bool searchChild )
		{
			var arr = new List<string>();
			if ( fileList.ContainsKey( dir ) )
			{
				arr.Add( dir );
				if ( searchChild )
				{
					var myDir = dir;

					if ( dir != "" )
						myDir += "/";

					var baseCount = myDir.Length;

					foreach ( var data in fileList.Keys )
					{
						if ( data.Length > baseCount )
						{
							if ( data.StartsWith( myDir ) )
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
		/// With dir "ui", a file in "ui/icon" is listed as "icon/&lt;name&gt;".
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

		/// <summary>
		/// Collects all descendants and, when searchChild is false, keeps only direct children: dir
		/// "ui" with "ui/icon" and "ui/icon/big" gives "icon".
		/// </summary>
		public override HashSet<string> GetDirectoryList( string dir, bool searchChild )
		{
			HashSet<string> result = new();
			dir = dir.ToLower();
			var arr = GetSearchFolderList( dir, true );
			var baseLen = dir.Length > 0 ? dir.Length + 1 : 0;

			foreach ( var data in arr )
			{
				if ( data.Length <= baseLen ) continue;
				var list = data.Remove( 0, baseLen ).Split( '/' );

				if ( searchChild )
				{
					result.Add( string.Join( "/", list ) );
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

		private string NormalizePath( string org )
		{
			return org.ToLower().Replace( '\\', '/' );
		}

		/// <summary>
		/// Lowercases and puts back the archive's separator; "ui/icon.png" stays as it is when that
		/// separator is '/'.
		/// </summary>
		private string ToZipPath( string path )
		{
			path = path.ToLower();
			if ( zipFolderSeparatorChar != '/' )
			{
				return path.Replace( '/', zipFolderSeparatorChar );
			}

			return path;
		}

		public override DateTime GetFileTime( string name, bool searchChild = true )
		{
			var dir = NormalizePath( Path.GetDirectoryName( name ) );
			var filename = NormalizePath( Path.GetFileName( name ) );

			return GetFileTime( dir, filename, searchChild );
		}

		/// <summary>
		/// Returns the entry's stored DateTime, or MinValue when no archive is open or no entry
		/// matches.
		/// </summary>
		public override DateTime GetFileTime( string dir, string filename, bool searchChild = true )
		{
			if ( zipFile == null )
				return DateTime.MinValue;

			var arr = GetSearchFolderList( dir, searchChild );
			foreach ( var data in arr )
			{
				if ( fileList.ContainsKey( data ) )
				{
					var list = fileList[data];
					if ( list.Contains( filename ) )
					{
						var path = string.IsNullOrEmpty( data ) ? ToZipPath( filename ?? "" ) : ToZipPath( data + "/" + filename );

						var zipEntry = zipFile.GetEntry( path );
						if ( zipEntry == null )
							return DateTime.MinValue;

						return zipEntry.DateTime;
					}
				}
			}

			return DateTime.MinValue;
		}
	}
}
