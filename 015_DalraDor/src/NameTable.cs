/*
 * Holds character entries read from a tab-separated table, each with an ID, a name and optional
 * prefix and face columns, and builds face file names from other file names. Lookups by name or ID
 * return the position in load order, and the other methods take that position as their index.
 */
using System.IO;
using System.Collections.Generic;

namespace DalraDor
{
	public class NameTable
	{
		private class NameInfo
		{
			public int ID;
			public string Name;
			public string Prefix;
			public string Face;
		};
		private List<NameInfo> NameList = new List<NameInfo>();

		public void LoadTable(string tableFile)
		{
			string textData = SingletonClass<global::DalraDor.File.FileManager>.Instance.ReadString("TABLE", tableFile);
			if(textData == null){
				return;
			}
			StringReader reader = new StringReader(textData);
			string srcLine;
			while((srcLine = reader.ReadLine()) != null){
				// Lines with fewer than two columns are skipped; a first column that is not an
				// integer makes int.Parse throw.
				string[] split = srcLine.Split('\t');
				if(split.Length >= 2){
					NameInfo node = new NameInfo();
					node.ID = int.Parse (split[0]);
					node.Name = split[1];
					if(split.Length >= 3){
						node.Prefix = split[2];
					}
					if(split.Length >= 4){
						node.Face = split[3];
					}
					NameList.Add(node);
				}
			}
		}

		public int GetTableNo(string name)
		{
			int cnt = 0;
			foreach(NameInfo info in NameList){
				if(info.Name == name){
					return cnt;
				}
				++cnt;
			}
			return -1;
		}

		public int GetTableNo(int id)
		{
			int cnt = 0;
			foreach(NameInfo info in NameList){
				if(info.ID == id){
					return cnt;
				}
				++cnt;
			}
			return -1;
		}

		public int GetID(int index)
		{
			if(index < 0 || index >= NameList.Count){
				return -1;
			}
			return NameList[index].ID;
		}

		public string GetName(int index)
		{
			if(index < 0 || index >= NameList.Count){
				return null;
			}
			return NameList[index].Name;
		}

		/// <summary>
		/// no 0 gives the prefix and 1 gives the face; any other value, or a column absent from the
		/// line, gives null.
		/// </summary>
		public string GetEx(int index, int no)
		{
			if(index < 0 || index >= NameList.Count){
				return null;
			}
			string result = null;
			switch(no){
			case 0:
				result = NameList[index].Prefix;
				break;
			case 1:
				result = NameList[index].Face;
				break;
			}
			return result;
		}

		public bool ComparePrefix(int index, string filename)
		{
			if(index < 0 || index >= NameList.Count){
				return false;
			}
			string prefix = GetEx(index, 0);
			if(prefix == null){
				return false;
			}
			return filename.StartsWith(prefix, System.StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// The index must be valid and the entry must have a face column, because the template is
		/// used without a null check.
		/// </summary>
		public string ConvertToFace(int index, string filename)
		{
			string prefix = GetEx(index, 0);
			string face = GetEx(index, 1);
			return _ConvertToFace(filename, prefix, face).ToLower();
		}

		/// <summary>
		/// Expands the face template: %f inserts the prefix, %n the first run of digits in
		/// filename, and %b the part before the first comma; any other '%' is copied as is.
		/// Everything from the first comma of filename onward is then appended. With face
		/// "%f_face%n", prefix "ab" and filename "ab012,3", the result is "ab_face012,3".
		/// </summary>
		private string _ConvertToFace(string filename, string prefix, string face)
		{
			string result = "";
			for(int i = 0; i < face.Length; ++i){
				if(face[i] == '%'){
					int j;
					// The character after '%' is read unchecked, so a template must not end with
					// '%'.
					char chr = face[i+1];
					switch(chr){
					case 'f':
						result += prefix;
						++ i;
						break;
					case 'n':
						for(j = 0;j < filename.Length; ++j){
							if((filename[j] >= '0' && filename[j] <= '9') || filename[j] == ','){
								for(;j<filename.Length; ++j){
									if((filename[j] < '0' || filename[j] > '9')){
										break;
									}
									result += filename[j];
								}
								break;
							}
						}
						++ i;
						break;
					case 'b':
						for(j = 0;j < filename.Length; ++j){
							if(filename[j] == ','){break;}
							result += filename[j];
						}
						++ i;
						break;
					default:
						result += face[i];
						break;
					}
				}
				else{
					result += face[i];
				}
			}
			int pos = filename.IndexOf(',');
			if(pos >= 0){
				result += filename.Substring(pos);
			}

			return result;
		}
	}
}
