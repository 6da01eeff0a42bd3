/*
 * Defines the common contract for a source of files, such as a loose folder, a zip archive or an
 * asset bundle, with lookups by path, listings and timestamps. Version orders packages for the
 * manager, and the ref overloads of the listing methods let a caller merge results from several
 * packages into one set.
 */
using System;
using System.Collections.Generic;

namespace DalraDor.File
{
	public abstract class Package
	{
		public enum PackageType
		{
			Unknown,
			RawFile,
			Zip,
			AssetBundle,
			Resources,
			Addressable
		}

		public PackageType packageType { get; protected set; } = PackageType.Unknown;

		public int Version { get; protected set; } = 0;

		public string packageName { get; protected set; } = "";

		/// <summary>
		/// The default asynchronous open just runs the synchronous OpenPackage and calls back at
		/// once; PackageAssetBundle overrides it with real async loading.
		/// </summary>
		public virtual void OpenPackageCallback( Action<bool> callback, string path, string password = null )
		{
			callback.Invoke( OpenPackage( path, password ) );
		}

		public abstract bool OpenPackage( string path, string password = null );

		public abstract File GetFile( string name, bool searchChild = true );

		public abstract File GetFile( string dir, string filename, bool searchChild = true );

		public abstract bool IsExist( string name, bool searchChild = true );

		public abstract bool IsExist( string dir, string file, bool searchChild = true );

		/// <summary>
		/// UnionWith adds into the caller's set, so paths found in several packages collapse into
		/// one entry.
		/// </summary>
		public void GetFileList( string dir, ref HashSet<string> list, bool searchChild )
		{
			var result = GetFileList( dir, searchChild );
			list.UnionWith( result );
		}

		public abstract HashSet<string> GetFileList( string dir, bool searchChild );

		public void GetDirectoryList( string dir, ref HashSet<string> list, bool searchChild )
		{
			var result = GetDirectoryList( dir, searchChild );
			list.UnionWith( result );
		}

		public abstract HashSet<string> GetDirectoryList( string dir, bool searchChild );

		public abstract DateTime GetFileTime( string name, bool searchChild = true );

		public abstract DateTime GetFileTime( string dir, string filename, bool searchChild = true );
	}
}
