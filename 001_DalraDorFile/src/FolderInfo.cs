/*
 * Loads a JSON description of data types with Unity's JsonUtility and indexes them by tag once
 * deserialized. Each DataType pairs a default extension with prefix rules that map file names to
 * SubInfo entries. Prefixes and extensions are lowercased on load, so matching against lowercased
 * names ignores case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DalraDor.File
{
	[Serializable]
	public class FolderInfo : ISerializationCallbackReceiver
	{
		[SerializeField]
		public List<DataType> dataTypes;

		/// <summary>
		/// Rebuilt only by OnAfterDeserialize, so it stays null until JsonUtility has filled the
		/// object.
		/// </summary>
		[NonSerialized]
		public Dictionary<string, DataType> dataTypesMap;

		public DataType this[string key]
		{
			get
			{
				if ( dataTypesMap.TryGetValue( key, out var data ) )
				{
					return data;
				}

				return null;
			}
		}

		public IList<string> GetDataTypeList()
		{
			return dataTypesMap.Keys.ToArray();
		}

		public static FolderInfo ReadJson( string text )
		{
			return JsonUtility.FromJson<FolderInfo>( text );
		}

		public void OnBeforeSerialize()
		{
		}

		/// <summary>
		/// A repeated tag makes Dictionary.Add throw.
		/// </summary>
		public void OnAfterDeserialize()
		{
			dataTypesMap = new();
			foreach ( var data in dataTypes )
			{
				data.SortSubList();
				data.ext = data.ext.ToLower();
				ToLower( data.sub );
				dataTypesMap.Add( data.tag, data );
			}
		}

		private void ToLower( List<SubInfo> sub )
		{
			if ( sub != null )
			{
				foreach ( var data in sub )
				{
					data.prefix = data.prefix.ToLower();
				}
			}
		}

		[Serializable]
		public class SubInfo
		{
			[SerializeField]
			public string comment;

			public string prefix;

			public string path;
		}

		[Serializable]
		public class DataType
		{
			[SerializeField]
			public string tag;

			public string ext;

			public List<SubInfo> sub;

			public void SortSubList()
			{
				// Sort in longest prefix order
				sub.Sort( ( a, b ) => b.prefix.Length - a.prefix.Length );
			}

			/// <summary>
			/// Sub is sorted longest first, so with prefixes "ui_" and "ui_icon_" the name
			/// "Data/UI_Icon_Sword" matches "ui_icon_". Only the file part is compared, and on a
			/// match fileName may gain ext.
			/// </summary>
			public SubInfo FindSubInfo( ref string fileName )
			{
				var fileOnlyName = System.IO.Path.GetFileName( fileName ).ToLower();
				foreach ( var data in sub )
				{
					if ( fileOnlyName.StartsWith( data.prefix ) )
					{
						AppendExtension( ref fileName );
						return data;
					}
				}

				return null;
			}

			/// <summary>
			/// With ext "png", "ui_icon" becomes "ui_icon.png", while a name that already has an
			/// extension is kept.
			/// </summary>
			public void AppendExtension( ref string fileName )
			{
				if ( !string.IsNullOrEmpty( ext ) )
				{
					var orgExt = System.IO.Path.GetExtension( fileName );
					if ( string.IsNullOrEmpty( orgExt ) )
					{
						fileName += "." + ext;
					}
				}
			}

			/// <summary>
			/// Case-sensitive, against the prefixes that were lowercased on load.
			/// </summary>
			public SubInfo FindPrefix( string prefix )
			{
				foreach ( var data in sub )
				{
					if ( data.prefix == prefix )
					{
						return data;
					}
				}

				return null;
			}

			public IList<string> GetPrefixList()
			{
				var list = new List<string>();
				foreach ( var data in sub )
				{
					list.Add( data.prefix );
				}

				return list;
			}
		}
	}
}
