/*
 * Collects script labels (lines starting with '#') into a tree keyed by dot-separated segments,
 * and each node remembers the file it was first seen in. The first EnumerateLabels call tries to
 * load a cached binary copy. Otherwise, and on every later call, files are scanned on a background
 * Task whose completion writes the cache through Save and fires a one-shot callback. FindLabel
 * waits for that task before reading the tree. The cache is a "CSLB" chunk followed by a
 * Deflate-encoded body: a sorted file-path table, then the label tree with each node's key,
 * file-table index and children.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using UnityEngine;

using DalraDor.Utility;
using DalraDor.Value;

using DalraDor.File;

namespace DalraDor.Script
{
	public class LabelManager : CompilerBase
	{
		/// <summary>
		/// Supplies the file list, the file reads and the cache paths for this manager.
		/// </summary>
		protected FileTag fileTag;

		private const string labelFilePath = "@Labels.cslb";
		private const string fileHeaderChunk = "CSLB";

		/// <summary>
		/// Maps each file path to its position in the cache's path table; both BinaryStore and
		/// BinaryLoad rebuild it.
		/// </summary>
		SortedDictionary<string, int> fileIndexedDic;
		/// <summary>
		/// Index-to-path table filled by BinaryLoad, used to resolve the file index stored with
		/// each label.
		/// </summary>
		string[] fileList;

		public bool IsLoadOK { get; protected set; }
		public bool IsOK { get; protected set; } = false;

		public bool IsLoading
		{
			// True from the moment a scan task is created until its completion callback clears it,
			// which happens after the cache is saved.
			get { return LoadingTask != null; }
		}

		/// <summary>
		/// Holds only top-level segments; deeper segments live in each LabelInfo's subLabels.
		/// </summary>
		protected Dictionary<string, LabelInfo> labels = new Dictionary<string, LabelInfo>();

		protected char labelHeader = '#';
		protected char labelSplitter = '.';
		protected char[] spaces = new char[] { ' ', '\t' };

		/// <summary>
		/// Only the first enumeration tries the cache; later calls always rescan files.
		/// </summary>
		private bool isFirstLoad = true;
		private bool loadingFlag = false;
		private Task LoadingTask = null;
		/// <summary>
		/// Invoked once when labels become available and then cleared, so it must be set again
		/// before each enumeration.
		/// </summary>
		private Action loadingEndCallback = null;


		public LabelManager(FileTag tag)
		{
			fileTag = tag;
		}

		public void SetLoadingEndCallback(Action action = null)
		{
			loadingEndCallback = action;
		}

		public IReadOnlyDictionary<string, LabelInfo> GetLabels()
		{
			return labels;
		}

		/// <summary>
		/// Splits the name and walks the tree. For "a.b.c", "a" is looked up here and FindSubLabel
		/// continues with the enumerator on "b". Returns null when the first segment is unknown.
		/// Split always yields at least one element, so the first MoveNext succeeds.
		/// </summary>
		public LabelInfo FindLabel(string label)
		{
			LoadingWait();

			var list = SplitLabel(label);

			IEnumerator<string> e = list.GetEnumerator();
			e.MoveNext();

			if (labels.TryGetValue(e.Current, out var info))
			{
				if (e.MoveNext())
				{
					return info.FindSubLabel(e);
				}

				return info;
			}

			return null;
		}



		public virtual bool EnumerateLabels()
		{
			// While a scan is in progress this returns false and changes nothing.
			if (IsLoading)
			{
				return false;
			}

			var files = fileTag.GetFiles(FileTag.Search.NoExtensionFile);

			return EnumerateLabels(files);
		}

		public virtual bool EnumerateLabels(IList<string> files)
		{
			if (IsLoading)
			{
				return false;
			}

			// Errors, labels and IsOK are reset before either the cache or the scan fills them
			// again.
			ClearError();
			labels.Clear();
			IsOK = false;

			if (isFirstLoad)
			{
				isFirstLoad = false;
				// A usable cache ends the call synchronously: the callback runs here, the given
				// files are not read, and the result is true.
				if (Load())
				{
					loadingEndCallback?.Invoke();
					loadingEndCallback = null;

					IsOK = true;
					return true;
				}
			}

			loadingFlag = true;

			// LoadingTask is cleared after Save and before the callback, so IsLoading stays
			// true while the cache is being written.
			LoadingTask = EnumerateLabelsTask(files, () =>
			{
				IsOK = true;
				loadingFlag = false;

				Save();

				LoadingTask = null;

				loadingEndCallback?.Invoke();
				loadingEndCallback = null;
			});

			// The task was created cold and is started here, so this returns at once; the result
			// only reflects errors recorded before the scan runs.
			LoadingTask.Start();

			return !IsError;
		}

		public void LoadingWait()
		{
			// Copied to a local because the task's callback sets the field to null, which could
			// happen between the check and the Wait.
			var task = LoadingTask;
			if (task != null)
			{
				task.Wait();
			}
		}

		private Task EnumerateLabelsTask(IList<string> files, Action callback)
		{
			return new Task(() =>
			{
				// Runs on the task. Paths failing CheckScriptPath and files that read as null are
				// skipped, and the callback then runs on the same thread.
				foreach (var path in files)
				{
					if (!CheckScriptPath(path))
					{
						continue;
					}

					var text = fileTag.ReadFile(path);
					if (text != null)
					{
						var file = new TextFile(path, text);
						EnumerateLabels(file, path);
					}
					else
					{
						// ファイルなしのエラー
					}
				}

				callback();
			});
		}

		public virtual void EnumerateLabels(TextFile textFile, string filePath)
		{
			// Rewinds and reads every line; a "#include" line yields "include" from CheckLabel and
			// is not added as a label.
			textFile.Seek(0);
			while (textFile.GetLine(out var str))
			{
				string label = CheckLabel(str);
				if (label != null)
				{
					if (label != "include")
					{
						AddLabel(label, filePath);
					}
				}

				textFile.StepLine();
			}
		}

		protected virtual void AddLabel(string label, string filePath)
		{
			// For "a.b" from file X, this creates labels["a"] and its sub-label "b", both with
			// file X. Existing nodes keep their first file, so the same label found in a later
			// file leaves the tree unchanged.
			var list = SplitLabel(label);
			var dic = labels;
			for (int i = 0; i < list.Count; i++)
			{
				string key = list[i];
				if (!dic.TryGetValue(key, out LabelInfo info))
				{
					info = new LabelInfo(key, filePath);
					dic[key] = info;
				}

				dic = info.subLabels;
			}
		}

		public virtual bool CheckScriptPath(string filePath)
		{
			// A path with an empty file name, or a file name starting with '&', is not scanned.
			var fileName = Path.GetFileName(filePath);
			if (!string.IsNullOrEmpty(fileName))
			{
				if (fileName[0] != '&')
				{
					// '&'始まりはファイル扱いしない
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// ラベルかどうかを判定
		/// ラベルの場合はラベル文字を返す
		/// </summary>
		/// <param name="str">1行の文字列</param>
		/// <returns>ラベルではない場合はnull</returns>
		public virtual string CheckLabel(string str)
		{
			if (!string.IsNullOrEmpty(str))
			{
				if (str[0] == labelHeader)
				{
					// The label ends at the first space, tab or "//", whichever comes first.
					// Example: "#scene.start // go" has a space at 12 and "//" at 13, so
					// Substring(1, 11) gives "scene.start". A lone "#" gives an empty label, and a
					// '#' after leading whitespace is not a label.
					int comment = str.IndexOf("//");
					int space = str.IndexOfAny(spaces);
					if (comment >= 0 || space >= 0)
					{
						comment = comment >= 0 ? comment : str.Length;
						space = space >= 0 ? space : str.Length;

						int minIndex = Math.Min(comment, space);

						str = str.Substring(1, minIndex - 1);
					}
					else
					{
						str = str.Substring(1);
					}

					return str;
				}
			}

			return null;
		}

		/// <summary>
		/// ラベルを分割する
		/// </summary>
		/// <param name="label"></param>
		public virtual List<string> SplitLabel(string label)
		{
			// No trimming or filtering: "a..b" gives three segments, the middle one empty.
			return new List<string>(label.Split(labelSplitter));
		}

		// ファイル関係 セーブ・ロード

		public bool Save()
		{
			string path = fileTag.GetFileFullPath(labelFilePath);
			// The resolved path is forced to the "cslb" extension before writing.
			path = System.IO.Path.ChangeExtension(path, "cslb");
			return Save(path);
		}

		public bool Load()
		{
			string path = fileTag.GetFilePath(labelFilePath);
			if (path == null)
			{
				return false;
			}


			// ファイル読み込み
			byte[] data = SingletonClass<FileManager>.Instance.ReadBytes(fileTag.TagName, path);
			if (data == null)
			{
				return false;
			}

			return Load(data);
		}


		public bool Save(string path)
		{
			BinaryBuffer fileBuffer = new BinaryBuffer();

			if (BinaryPack(fileBuffer))
			{
				if (fileBuffer.Save(path))
				{
					return true;
				}
			}

			return false;
		}

		public bool Load(byte[] data)
		{
			// ファイルの読み込み
			BinaryBuffer fileBuffer = new BinaryBuffer(data);

			// IsLoadOK reflects the most recent Load(byte[]) call.
			IsLoadOK = Load(fileBuffer);
			return IsLoadOK;
		}

		private bool Load(BinaryBuffer buffer)
		{
			// Any exception during unpacking becomes a false result, so EnumerateLabels falls back
			// to scanning.
			try
			{
				// 展開
				if (!BinaryUnpack(buffer))
				{
					return false;
				}
			}
			catch
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// バイナリファイル化
		/// </summary>
		protected virtual bool BinaryPack(BinaryBuffer fileBuffer)
		{
			// The tree is serialized into a separate buffer first so it can be written compressed
			// after the plain header chunk.
			BinaryBuffer buffer = new BinaryBuffer();

			if (!BinaryStore(buffer))
			{
				return false;
			}

			fileBuffer.WriteChunk(fileHeaderChunk);
			fileBuffer.WriteEncode(buffer, BinaryBuffer.CompressionType.Deflate);


			return true;
		}

		/// <summary>
		/// Reads in the reverse order of BinaryPack: the header chunk must match, the body is
		/// decoded, then the tree is rebuilt.
		/// </summary>
		protected virtual bool BinaryUnpack(BinaryBuffer fileBuffer)
		{
			// チャンクチェック
			if (!fileBuffer.CheckChunk(fileHeaderChunk))
			{
				return false;
			}

			if (!fileBuffer.ReadDecode())
			{
				return false;
			}

			return BinaryLoad(fileBuffer);
		}





		public virtual bool BinaryStore(BinaryBuffer buffer)
		{
			// Collects every distinct file path in the tree, then numbers the paths in the
			// dictionary's sorted order; with paths "b" and "a", "a" is written as 0 and "b" as 1.
			fileIndexedDic = new SortedDictionary<string, int>();
			EnumerateFiles(labels);

			buffer.WriteLength(fileIndexedDic.Count);

			int index = 0;
			// The keys are copied because assigning values while enumerating the dictionary itself
			// would invalidate the enumerator.
			var keys = fileIndexedDic.Keys.ToArray();
			foreach (var key in keys)
			{
				fileIndexedDic[key] = (index++);

				buffer.Write(key);
			}

			return BinaryStore(buffer, labels);
		}

		private void EnumerateFiles(Dictionary<string, LabelInfo> labelList)
		{
			foreach (var item in labelList)
			{
				var info = item.Value;

				string filePath = info.FilePath;

				// The value is a placeholder; only the set of keys matters here, and repeated
				// paths collapse.
				fileIndexedDic[filePath] = 0;

				EnumerateFiles(info.subLabels);
			}
		}

		/// <summary>
		/// Pre-order: a child count, then for each node its key, its file index and, recursively,
		/// its children.
		/// </summary>
		private bool BinaryStore(BinaryBuffer buffer, Dictionary<string, LabelInfo> labelList)
		{
			int count = labelList.Count;

			buffer.WriteLength(count);

			foreach (var item in labelList)
			{
				var key = item.Key;
				var info = item.Value;


				buffer.Write(key);

				var filePath = info.FilePath;
				var index = fileIndexedDic[filePath];

				buffer.WriteLength(index);

				BinaryStore(buffer, info.subLabels);
			}

			return true;
		}

		public virtual bool BinaryLoad(BinaryBuffer buffer)
		{
			labels.Clear();

			fileIndexedDic = new SortedDictionary<string, int>();

			int length = buffer.ReadLength();
			for (int i = 0; i < length; i++)
			{
				var filePath = buffer.ReadString();
				fileIndexedDic[filePath] = i;
			}

			// The sorted key order matches the stored indexes only because BinaryStore wrote the
			// table in sorted order.
			fileList = fileIndexedDic.Keys.ToArray();

			return BinaryLoad(buffer, labels);
		}

		private bool BinaryLoad(BinaryBuffer buffer, Dictionary<string, LabelInfo> labelList)
		{
			int count = buffer.ReadLength();

			for (int i = 0; i < count; i++)
			{
				var key = buffer.ReadString();
				var index = buffer.ReadLength();
				// An index outside the file table fails the load.
				if (!(0 <= index && index < fileList.Length))
				{
					return false;
				}

				LabelInfo info = new LabelInfo(key, fileList[index]);
				labelList[key] = info;

				BinaryLoad(buffer, info.subLabels);
			}

			return true;
		}
	}
}
