/*
 * Reads named lists of difference entries from a table and combines the entries selected by an
 * index path into one comma-separated string. A line starting with '#' names the next list, and
 * each other non-empty line gives a difference string and, optionally, the name of the list to
 * descend into. Get starts at "_TOP_", overlays each selected entry's fields onto the accumulated
 * result, inserts BaseOption before the first comma and turns '@' into '0'. GetCount returns how
 * many entries the list at the end of a path holds.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace DalraDor
{
	class CharacterModeTable
	{
		private class DiffInfo
		{
			public string dif;
			public string next;
		};

		/// <summary>
		/// Entries are grouped under the latest '#' name; a name with no entries is never stored,
		/// and the same name appearing twice makes Dictionary.Add throw.
		/// </summary>
		public bool LoadTable(string tableFile)
		{
			string textData = SingletonClass<global::DalraDor.File.FileManager>.Instance.ReadString("TABLE", tableFile);
			if(textData == null){
				return false;
			}
			StringReader reader = new StringReader(textData);
			string regname = "";
			List<string> array;
			List<DiffInfo> lastList = new List<DiffInfo>();
			string srcLine;
			while((srcLine=reader.ReadLine()) != null){
				if(srcLine.Length == 0){continue;}
				if(srcLine[0] == '#'){
					if(lastList.Count > 0){
						DiffCollection.Add(regname, lastList);
						lastList = new List<DiffInfo>();
					}
					regname = srcLine.Substring(1);
					continue;
				}
				array = GetStringArray(srcLine);
				if(array.Count > 0){
					DiffInfo node = new DiffInfo();

					node.dif = array[0];
					if(array.Count > 1){
						node.next = array[1];
					}
					lastList.Add(node);
				}
			}
			if(lastList != null && lastList.Count>0){
				DiffCollection.Add(regname, lastList);
			}
			return true;
		}

		/// <summary>
		/// Returns true with partial text when an index is out of range or an entry has no next
		/// name; returns false only when a next name has no list.
		/// </summary>
		public bool Get(out string final, int[] index)
		{
			final = "";
			if(DiffCollection.ContainsKey("_TOP_") == false){
				return false;
			}
			List<DiffInfo> nowList = DiffCollection["_TOP_"];
			string total = "";
			for(int i = 0; i < index.Length; ++i){
				if(nowList == null || nowList.Count <= index[i]){
					break;
				}
				total = MargeDif(total, nowList[index[i]].dif);
				string nextString = nowList[index[i]].next;
				if(nextString == null){break;}
				if(DiffCollection.ContainsKey(nextString) == false){
					return false;
				}
				nowList = DiffCollection[nextString];
			}
			// Text whose first field is empty, or that has no comma, gets no BaseOption.
			int ofs = total.IndexOf(',');
			if(ofs > 0){
				total = total.Insert(ofs, BaseOption);
			}
			final = total.Replace('@', '0');
			return true;
		}

		/// <summary>
		/// Returns 0 when any step is out of range or does not lead to an existing list.
		/// </summary>
		public int GetCount(int[] index)
		{
			if(DiffCollection.ContainsKey("_TOP_") == false){
				return 0;
			}
			List<DiffInfo> nowList = DiffCollection["_TOP_"];
			for(int i = 0; i < index.Length; ++i){
				if(nowList == null){return 0;}
				if(nowList.Count <= index[i]){
					return 0;
				}
				string nextString = nowList[index[i]].next;
				// An entry with no next name has no nested list, so the count is 0.
				if(nextString == null || DiffCollection.ContainsKey(nextString) == false){
					return 0;
				}
				nowList = DiffCollection[nextString];
			}

			if(nowList == null){return 0;}
			return nowList.Count;
		}

		public void SetBaseOption(string option)
		{
			if(option == null){
				BaseOption = "";
			}
			else{
				BaseOption = option;
			}
		}

		private List<string> GetStringArray(string lineText)
		{
			List<string> array = new List<string>();
			char[] trimChars = {' '};
			string[] trimStrings = lineText.Split(trimChars, StringSplitOptions.RemoveEmptyEntries);
			array.InsertRange(0, trimStrings);
			return array;
		}

		/// <summary>
		/// The first merge starts from "", which splits into one empty field, so a leading "@"
		/// keeps that field empty until '@' replacement runs in Get.
		/// </summary>
		private string MargeDif(string dif1, string dif2)
		{
			string result = "";
			string[] strings1 = dif1.Split(',');
			string[] strings2 = dif2.Split(',');
			List<string> list1 = new List<string>();
			List<string> list2 = new List<string>();
			if(strings1.Length != 0)
				list1.InsertRange(0, strings1);
			if(strings2.Length != 0)
				list2.InsertRange(0, strings2);
			List<string> diff = _MargeDif(list1, list2);
			for(int i = 0; i < diff.Count; ++i){
				if(i > 0){
					result += ",";
				}
				result += diff[i];
			}
			return result;
		}

		/// <summary>
		/// With dif1 "1,2" and dif2 "@,5,6", the result is 1,5,6: "@" keeps the earlier field, and
		/// extra fields on either side are kept.
		/// </summary>
		private List<string> _MargeDif(List<string> dif1, List<string> dif2)
		{
			List<string> result = new List<string>();
			int max = System.Math.Max(dif1.Count, dif2.Count);
			for(int i = 0; i < max; ++i){
				if(i < dif1.Count && i < dif2.Count){
					if(dif2[i] == "@"){
						result.Add(dif1[i]);
					}
					else{
						result.Add(dif2[i]);
					}
				}
				else if(i < dif1.Count){
					result.Add(dif1[i]);
				}
				else{
					result.Add(dif2[i]);
				}
			}
			return result;
		}

		private string BaseOption = "";
		private Dictionary< string, List<DiffInfo> > DiffCollection = new Dictionary< string, List<DiffInfo> >();
	}
}
