/*
 * Holds files keyed by FileKey so equal keys share one stored object. Files can be looked up by
 * key or by an equivalent file, and group readiness comes from each file's state.
 */
using System.Collections.Generic;
using System.Linq;

namespace DalraDor.TaskUtility
{
	public class BridgeFileGroup
	{

		public ICollection<BridgeFileBase> Files => files.Values;
		public BridgeFileBase this[ string key ]
		{
			get
			{
				if ( files.TryGetValue( key , out var value ) )
				{
					return value;
				}
				else return null;
			}
		}

		public BridgeFileBase this[ BridgeFileBase file ]
		{
			get
			{
				return this[ file.FileKey ];
			}
		}

		public bool IsCompleted => files.All( p => p.Value.IsCompleted );

		public bool IsWaitMainThreadProcess => files.Any( p => p.Value.IsWaitMainThreadProcess );

		protected Dictionary<string , BridgeFileBase> files = new Dictionary<string , BridgeFileBase>();


		public BridgeFileGroup ()
		{
		}


		public bool Exist( BridgeFileBase file )
		{
			return files.ContainsKey( file.FileKey );
		}

		/// <summary>
		/// When the key already exists, the new object is not stored; with isAddIfExist its count
		/// is added to the stored file's count (e.g. 2 + 1 = 3) and true is returned, otherwise
		/// false.
		/// </summary>
		public bool Add( BridgeFileBase file , bool isAddIfExist = false )
		{
			if ( !files.TryGetValue( file.FileKey , out var currentFile ) )
			{
				files[ file.FileKey ] = file;
				return true;
			}
			else
			if ( isAddIfExist )
			{
				currentFile.CountUp( file.ReferenceCount );
				return true;
			}
			else return false;
		}

		public void MainThreadProcess()
		{
			//条件次第ではスキップされるが、素直にメインスレッドで行わなければならない。
			foreach ( var item in files )
			{
				var file = item.Value;
				file.MainThreadProcess();
			}
		}

	}

}
