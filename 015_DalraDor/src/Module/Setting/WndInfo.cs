/*
 * Loads message-window sets from an XML file in the CONFIG area, keyed by each top-level tag name,
 * and tracks which set is current. For every set it reads a script name and four image names for
 * the mes, log and fselect windows, plus menu0, menu1 and onward until the first missing index.
 * Names are stored without directory or extension. currentSetName starts as default and only
 * changes to a loaded name, and GetCurrentSet returns null when that name has no loaded set.
 */
using System.Collections.Generic;
using System.IO;
using DalraDor.File;


namespace DalraDor.Module.Setting
{
	public class WndInfo
	{
		public class WndSet
		{
			public class Info
			{
				public string script;
				public List<string> img = new List<string>();
			}
			public Info Mes;
			public Info Log;
			public Info Fselect;
			public Info[] Menu;
		}
		public string currentSetName { get; private set; } = "default";
		public Dictionary<string, WndSet> wndSet = new Dictionary<string, WndSet>();

		public WndInfo( string configFile = "meswnd.xml" )
		{
			var text = FileManager.Instance.ReadString("CONFIG", configFile);
			if (text == null) return;

			var reader = new XmlReader(text, "document");
			if (reader == null) return;

			//--------------------------------------------------------------------
			var setlist = reader.GetChildTag("");
			// Each direct child of the document root becomes one set; a repeated name would make
			// Dictionary.Add throw.
			foreach( var set in setlist )
			{
				WndSet newset = new WndSet();
				newset.Mes = ReadInfo(reader, set, "mes");
				newset.Log = ReadInfo(reader, set, "log");
				newset.Fselect = ReadInfo(reader, set, "fselect");

				//--------------------------------
				List<WndSet.Info> menuList = new List<WndSet.Info>();
				// Menus must be numbered contiguously from menu0; a gap ends the list, and a set
				// with no menu0 gets an empty array.
				for (int i=0; IsExistInfo(reader, set, $"menu{i}"); i++)
				{
					var info = ReadInfo(reader, set, $"menu{i}");
					menuList.Add(info);
				}
				newset.Menu = menuList.ToArray();
				//--------------------------------

				wndSet.Add(set, newset);
			}

		}

		private WndSet.Info ReadInfo(XmlReader reader, string rootname, string infoname )
		{
			WndSet.Info info = new WndSet.Info();

			//-----------------------------------------------------
			string[] path = new string[3];
			path[0] = rootname;
			path[1] = infoname;
			path[2] = "script";
			// A missing script tag gives an empty string, which stays empty after stripping; a
			// value such as dir/name.ext becomes name.
			info.script = reader.GetString( path, "" );
			info.script = Path.GetFileNameWithoutExtension(info.script);

			//-----------------------------------------------------
			for( int img=0; img<4; img++ )
			{
				// Looks up img00 through img03; a missing one adds an empty string, so img always
				// holds four entries and keeps slot positions stable.
				path[2] = $"img0{img}";
				string file = reader.GetString( path, "" );
				//-----------------------------------------------------
				file = Path.GetFileNameWithoutExtension(file);
				info.img.Add( file );
			}

			return info;
		}
		private bool IsExistInfo(XmlReader reader, string rootname, string infoname )
		{
			//-----------------------------------------------------
			string[] path = new string[2];
			path[0] = rootname;
			path[1] = infoname;
			return reader.IsExistTag(path);
		}

		public void SetCurrentSetName( string set )
		{
			// Unknown names are ignored and the previous set stays current.
			if( wndSet.ContainsKey( set ) )
			{
				currentSetName = set;
			}
		}
		public WndSet GetCurrentSet()
		{
			if( wndSet.ContainsKey( currentSetName ) == false )
			{
				return null;
			}
			return wndSet[ currentSetName ];
		}

	}
}
