/*
 * Groups image file names into named patterns read from a table, and counts or lists which of them
 * are marked as viewed in GlobalData's alreadyViewedImageList. A '[name]' line starts a pattern,
 * and the lines after it are its files; all names are lowercased and have spaces and tabs removed.
 * RegistPattern marks every file of a pattern, while GetRegistCount and GetFile consider only
 * marked files.
 */
using System.IO;
using System.Collections.Generic;

namespace DalraDor
{
	public class ImageRegistTable
	{
		private class ImagePatternInfo
		{
			public string BaseName;
			public List<string> FileList = new List<string>();
		};
		private List<ImagePatternInfo> ImageTable = new List<ImagePatternInfo>();

		/// <summary>
		/// Lines starting with '@' are skipped before comments are removed. Each pattern is stored
		/// when the next header starts, but the last one only if it has files.
		/// </summary>
		public void LoadTable(string tableFile)
		{
			string textData = SingletonClass<global::DalraDor.File.FileManager>.Instance.ReadString("TABLE", tableFile);
			if(textData == null){
				return;
			}
			StringReader reader = new StringReader(textData);
			ImagePatternInfo lastNode = null;
			string srcLine;
			while((srcLine = reader.ReadLine()) != null){
				if(srcLine.Length == 0){continue;}
				if(srcLine[0] == '@'){continue;}
				int pos = srcLine.IndexOf("//");
				if(pos != -1){
					srcLine = srcLine.Remove(pos);
				}
				srcLine = srcLine.Replace ("\t", "");
				srcLine = srcLine.Replace (" ", "");
				if(srcLine.Length == 0){continue;}
				if(srcLine[0] == '['){
					if(lastNode != null){
						ImageTable.Add(lastNode);
					}
					// Text after ']' on a header line is dropped.
					srcLine = srcLine.Remove(0, 1);
					lastNode = new ImagePatternInfo();
					pos = srcLine.IndexOf(']');
					if(pos != -1){
						srcLine = srcLine.Remove(pos);
					}
					lastNode.BaseName = srcLine.ToLower();
				}
				else if(lastNode != null){
					lastNode.FileList.Add(srcLine.ToLower());
				}
			}
			if(lastNode != null && lastNode.FileList.Count > 0){
				ImageTable.Add(lastNode);
			}
		}

		public void RegistFile(string filename)
		{
			SingletonClass<GlobalData>.Instance.alreadyViewedImageList.Regist(filename);
		}

		public void RegistPattern(string patternName)
		{
			ImagePatternInfo node = SearchNode(patternName);
			if(node != null){
				foreach(string filename in node.FileList){
					RegistFile(filename);
				}
			}
		}

		/// <summary>
		/// Normalize lowercases the name before the lookup.
		/// </summary>
		public bool IsRegist(string filename)
		{
			filename = Normalize(filename);
			return SingletonClass<GlobalData>.Instance.alreadyViewedImageList.IsRegist(filename);
		}

		public int GetRegistCount(string pattern)
		{
			int count = 0;
			ImagePatternInfo node = SearchNode(pattern);
			if(node != null){
				foreach(string filename in node.FileList){
					if(IsRegist(filename)){
						count ++;
					}
				}
			}
			return count;
		}

		public int GetRegistCount(int patternIndex)
		{
			if(patternIndex >= ImageTable.Count){
				return 0;
			}
			int count = 0;
			ImagePatternInfo node = ImageTable[patternIndex];
			if(node != null){
				foreach(string filename in node.FileList){
					if(IsRegist(filename)){
						count ++;
					}
				}
			}
			return count;
		}

		/// <summary>
		/// diffIndex counts only marked files: with files a, b and c, of which only a and c are
		/// marked, diffIndex 1 returns c. Out-of-range indexes give null.
		/// </summary>
		public string GetFile(int tid, int patternIndex, int diffIndex)
		{
			if(patternIndex >= ImageTable.Count){
				return null;
			}
			ImagePatternInfo node = ImageTable[patternIndex];
			if(diffIndex >= node.FileList.Count){
				return null;
			}
			int count = 0;
			for(int i = 0; i < node.FileList.Count; ++i){
				if(IsRegist(node.FileList[i])){
					if(count == diffIndex){
						return node.FileList[i];
					}
					count ++;
				}
			}
			return null;
		}

		private string Normalize(string name)
		{
			name = name.ToLower();
			if(name.IndexOf(',') != -1){
				return name;
			}
			string[] names = name.Split(',');
			int len = names.Length - 1;
			for(; len>0; len--){
				if(names[len] != "0"){
					break;
				}
			}
			string result = names[0];
			for(int i = 1; i <= len; ++i){
				result += ",";
				result += names[i];
			}
			return result;
		}

		/// <summary>
		/// Linear search; if two patterns share a name, the first one read wins.
		/// </summary>
		private ImagePatternInfo SearchNode(string pattern)
		{
			pattern = pattern.ToLower();
			foreach(ImagePatternInfo node in ImageTable){
				if(node.BaseName == pattern){
					return node;
				}
			}
			return null;
		}
	}
}
