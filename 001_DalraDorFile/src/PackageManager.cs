/*
 * Keeps the process-wide ordered list of packages and answers file queries by asking them in turn.
 * A raw-file package on CurrentDataPath is created with the instance, and archives and bundles are
 * added by OpenPackage, whose file extension picks the type. The list is sorted by descending
 * Version, so the first package reporting a file supplies it. Raw-file packages carry
 * int.MaxValue, so loose files are found ahead of packages with ordinary versions.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace DalraDor.File
{
	public class PackageManager : SingletonClass<PackageManager>
	{
		public static string CurrentDataPath { get; private set; }

		public static PackageManager InitializeInstance( string path )
		{
			// Set before reading Instance so that a constructor run here opens the raw package at
			// this path; SetPackagePath then reopens every listed package at it.
			CurrentDataPath = path;

			var instance = Instance;
			instance.SetPackagePath( path );
			return instance;
		}

		public static string GetRawFilePath()
		{
			return CurrentDataPath;
		}

		private List<Package> PackageList = null;

		public PackageManager()
		{
			PackageList = new List<Package>();

			var rawFilePackage = new PackageRawFile();
			rawFilePackage.OpenPackage( GetRawFilePath() );
			PackageList.Add( rawFilePackage );
		}

		public void SetPackagePath( string path )
		{
			foreach ( var package in PackageList )
			{
				package.OpenPackage( path );
			}
		}

		public void SetRawFileDirectory( string rawFileFolder )
		{
			var package = new PackageRawFile();
			package.OpenPackage( GetDefaultBasePath() + "/" + rawFileFolder );
			PackageList.Add( package );
			// Equal versions, as between two raw packages, may end up in either order, since
			// List.Sort is not stable.
			PackageList.Sort( ( a, b ) => b.Version - a.Version );
		}

		/// <summary>
		/// With path null the base is Application.dataPath, so "data.dat" opens
		/// "&lt;dataPath&gt;/data.dat"; with path "" the file is used as given. No extension
		/// selects an asset bundle and ".dat" (case-sensitive) a zip; anything else returns false
		/// without adding a package.
		/// </summary>
		public bool OpenPackage( string file, string path = null, bool sort = true, string password = null )
		{
			var basePath = path ?? GetDefaultBasePath();

			var extension = Path.GetExtension( file );
			Package newPackage = null;

			if ( extension.Equals( "" ) )
			{
				newPackage = new PackageAssetBundle();
			}
			else if ( extension.Equals( ".dat" ) )
			{
				newPackage = new PackageZip();
			}

			if ( newPackage == null )
				return false;

			if ( basePath != "" )
			{
				if ( !newPackage.OpenPackage( $"{basePath}/{file}", password ) )
					return false;
			}
			else
			{
				if ( !newPackage.OpenPackage( file ?? "", password ) )
					return false;
			}

			PackageList.Add( newPackage );

			if ( sort )
				PackageList.Sort( ( a, b ) => b.Version - a.Version );

			return true;
		}

		/// <summary>
		/// The package is added and the list sorted right away, before the asynchronous open
		/// reports back through callback.
		/// </summary>
		public bool OpenPackageCallback( System.Action<bool> callback, string file, string path = null, bool sort = true, string password = null )
		{
			var basePath = path ?? GetDefaultBasePath();

			var extension = Path.GetExtension( file );
			Package newPackage = null;

			if ( extension.Equals( "" ) )
			{
				newPackage = new PackageAssetBundle();
			}
			else if ( extension.Equals( ".dat" ) )
			{
				newPackage = new PackageZip();
			}

			if ( newPackage == null )
			{
				callback.Invoke( true );
				return false;
			}

			if ( basePath != "" )
			{
				newPackage.OpenPackageCallback( callback, $"{basePath}/{file}", password );
			}
			else
			{
				newPackage.OpenPackageCallback( callback, file ?? "", password );
			}

			PackageList.Add( newPackage );

			if ( sort )
				PackageList.Sort( ( a, b ) => b.Version - a.Version );

			return true;
		}

		/// <summary>
		/// Directory.GetFiles yields full paths, so each is opened with an empty base path. Each is
		/// added unsorted and the list is sorted once at the end. Files with other extensions are
		/// skipped by OpenPackage.
		/// </summary>
		public bool OpenPackages( string folder, string basePath = null, string password = null )
		{
			var fileArr = GetPackages( folder, basePath, password );

			foreach ( var fileName in fileArr )
			{
				OpenPackage( fileName, "", false, password );
			}

			SortPackages();

			return true;
		}

		public string[] GetPackages( string folder, string basePath = null, string password = null )
		{
			var path = basePath ?? GetDefaultBasePath();
			var fullPath = path + "/" + folder;

			var arr = Directory.GetFiles( fullPath, "*" );
			return arr;
		}

		public void SortPackages()
		{
			PackageList.Sort( ( a, b ) => b.Version - a.Version );
		}

		private string GetDefaultBasePath()
		{
			var defaultPath = UnityEngine.Application.dataPath;

			return defaultPath;
		}

		/// <summary>
		/// 주어진 파일의 경로를 탐색한다. 경로에서 찾지 못하면 패키지에서 탐색한다.
		/// </summary>
		public File SearchFile( string filename, bool seachChild = true )
		{
			// The first match in sorted order wins, so a higher-version package hides the same
			// name in a lower one.
			foreach ( var package in PackageList )
			{
				if ( package.IsExist( filename, seachChild ) )
				{
					return package.GetFile( filename, seachChild );
				}
			}

			return null;
		}

		/// <summary>
		/// 주어진 파일이 들어 있는 패키지의 종류를 반환한다.
		/// </summary>
		public Package.PackageType GetPackageType( string filename, bool seachChild = true )
		{
			foreach ( var package in PackageList )
			{
				if ( package.IsExist( filename, seachChild ) )
				{
					return package.packageType;
				}
			}

			return Package.PackageType.Unknown;
		}

		/// <summary>
		/// 주어진 경로의 파일명 리스트를 반환한다.
		/// </summary>
		public HashSet<string> GetFileList( string dir, bool searchChild = true )
		{
			HashSet<string> result = new();
			foreach ( var package in PackageList )
			{
				package.GetFileList( dir, ref result, searchChild );
			}

			return result;
		}

		/// <summary>
		/// 주어진 경로의 디렉토리 리스트를 반환한다.
		/// </summary>
		public HashSet<string> GetDirectoryList( string dir, bool searchChild = true )
		{
			HashSet<string> result = new();
			foreach ( var package in PackageList )
			{
				package.GetDirectoryList( dir, ref result, searchChild );
			}

			return result;
		}

		/// <summary>
		/// Takes the time from the first package holding the file; MinValue means no package has
		/// it.
		/// </summary>
		public System.DateTime GetFileTime( string filename, bool seachChild = true )
		{
			foreach ( var package in PackageList )
			{
				if ( package.IsExist( filename, seachChild ) )
				{
					return package.GetFileTime( filename, seachChild );
				}
			}

			return System.DateTime.MinValue;
		}
	}
}
