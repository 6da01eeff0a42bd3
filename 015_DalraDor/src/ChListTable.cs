/*
 * Builds a tree of comma-separated difference strings and merges the entries picked by a path of
 * indices into one string. A '#name' line opens a list, and each following line gives a difference
 * string and an optional name of the next list. Get walks from the "_TOP_" list, merges each
 * chosen entry over the text so far and follows its next name. GetCount reports the size of the
 * list reached by a path.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace DalraDor
{
	class ChListTable
	{
		private class Node
		{
			public string dif;
			public string next;
		};

		/// <summary>
		/// Lines before the first header go under the empty name, and a header with no entries adds
		/// nothing. A list name repeated in the table makes Dictionary.Add throw.
		/// </summary>
		public bool LoadTable(string tableFile)
		{
			string textData = SingletonClass<global::DalraDor.File.FileManager>.Instance.ReadString("TABLE", tableFile);
			if(textData == null){
				return false;
			}
			StringReader sr = new StringReader(textData);
			string key = "";
			List<string> strArr;
			List<Node> list = new List<Node>();

			string str;
			while ((str = sr.ReadLine()) != null){
				if(str.Length == 0){
					continue;
				}
				if(str[0] == '#'){
					if(list.Count > 0){
						Map.Add(key, list);
						list = new List<Node>();
					}
					key = str.Substring(1);
					continue;
				}
				strArr = GetStringArr(str);
				if(strArr.Count > 0){
					Node node = new Node();
					node.dif = strArr[0];
					if(strArr.Count > 1){
						node.next = strArr[1];
					}
					list.Add(node);
				}
			}
			if(list != null && list.Count>0){
				Map.Add(key, list);
			}
			return true;
		}

		/// <summary>
		/// An index past the end of its list, or an entry with no next name, ends the walk and
		/// keeps the text merged so far. A next name missing from the table returns false.
		/// </summary>
		public bool Get(out string final, int[] id)
		{
			final = "";
			if(Map.ContainsKey("_TOP_") == false){
				return false;
			}
			List<Node> list = Map["_TOP_"];
			string total = "";
			for(int i = 0; i < id.Length; ++i){
				if(list == null || list.Count <= id[i]){
					break;
				}
				total = MargeDif(total, list[id[i]].dif);
				string nextKey = list[id[i]].next;
				if(nextKey == null){break;}
				if(Map.ContainsKey(nextKey) == false){
					return false;
				}
				list = Map[nextKey];
			}
			// With baseOpt "x", "12,3,@" becomes "12x,3,0": the option goes before the first
			// comma, and each remaining '@' becomes '0'.
			int ofs = total.IndexOf(',');
			if(ofs > 0){
				total = total.Insert(ofs, baseOpt);
			}
			final = total.Replace('@', '0');
			return true;
		}

		/// <summary>
		/// An empty path counts the "_TOP_" list; otherwise every step must pass through an
		/// existing next name, or the result is 0.
		/// </summary>
		public int GetCount(int[] id)
		{
			if(Map.ContainsKey("_TOP_") == false){
				return 0;
			}
			List<Node> list = Map["_TOP_"];
			for(int i = 0; i < id.Length; ++i){
				if(list == null){return 0;}
				if(list.Count <= id[i]){
					return 0;
				}
				string nextKey = list[id[i]].next;
				// A null next key is checked first, because Dictionary rejects null keys.
				if(nextKey == null || Map.ContainsKey(nextKey) == false){
					return 0;
				}
				list = Map[nextKey];
			}

			if(list == null){return 0;}
			return list.Count;
		}

		public void SetBaseOpt(string opt)
		{
			if(opt == null){
				baseOpt = "";
			}
			else{
				baseOpt = opt;
			}
		}

		private List<string> GetStringArr(string str)
		{
			List<string> list = new List<string>();
			char[] chs = {' '};
			string[] strs = str.Split(chs, StringSplitOptions.RemoveEmptyEntries);
			list.InsertRange(0, strs);
			return list;
		}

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
		/// Field i comes from dif2 unless dif2 holds "@" there, in which case dif1 keeps its field;
		/// the longer list supplies the rest. For example, "a,b,c" merged with "@,x" gives "a,x,c".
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

		private string baseOpt = "";
		private Dictionary< string, List<Node> > Map = new Dictionary< string, List<Node>>();
	}
}
