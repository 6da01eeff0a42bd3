/*
 * Keeps prefetched resource files for the script's label blocks. LookAhead builds a
 * BridgeFileGroup for the block at the given offset and the blocks after it, creating each file
 * through a per-tag TagCache so that a file shared by blocks is loaded once. Readiness checks and
 * main-thread work use the group of the block at offset 0 of CurrentLabelBlock, so LookAhead must
 * run first; before that, those checks report nothing pending. AddBridgeObject queues main-thread
 * work in BridgeBuffer, and CallFromMainThread carries it out.
 */
using System.Text;
using System.Collections.Generic;
using System.Threading;

using UnityEngine;

using DalraDor.Script;
using DalraDor.File;
using DalraDor.Command;
using DalraDor.TaskUtility;

namespace DalraDor
{
	/// <summary>
	/// ファイルキャッシュ管理クラス
	/// </summary>
	public class FileCacheManager : SingletonClass<FileCacheManager>
	{
		/// <summary>
		/// 現在参照しているブロック
		/// </summary>
		LabelBlocks CurrentLabelBlock;
		/// <summary>
		/// 現在参照している表示ラベル名
		/// </summary>
		string CurrentLabelName;
		/// <summary>
		/// 現在参照しているブロックのインデックス
		/// </summary>
		int CurrentLabelIndex;

		/// <summary>
		/// 1度にいくつ先読みするか
		/// 動的に増減するものではない
		/// </summary>
		int LookAheadCount = 2;

		/// <summary>
		/// タグ毎のキャッシュ
		/// </summary>
		Dictionary<string, TagCache> TagCaches = new Dictionary<string, TagCache>();

		/// <summary>
		/// ラベル毎のキャッシュ
		/// </summary>
		Dictionary<string, BridgeFileGroup> LabelCaches = new Dictionary<string, BridgeFileGroup>();
		/// <summary>
		/// Background loader: CreateCacheFile queues new files here and starts it, and IsLoadReady
		/// polls it through CheckTask.
		/// </summary>
		FileLoadTask fileLoadTask = new FileLoadTask();
		public BridgeBuffer BridgeBuffer = new BridgeBuffer();

		/// <summary>
		/// unityロードが非同期で行われているか
		/// </summary>
		public bool IsLoadingFileUnityAsync { get; private set; }

		/// <summary>
		/// unityロードの終了を待つ
		/// </summary>
		public void WaitLoadingFileUnity()
		{
			// Polls every millisecond until the load callback in CallFromMainThread clears the
			// flag; when no load is running it returns at once.
			while (IsLoadingFileUnityAsync)
				Thread.Sleep(1);
		}

		/// <summary>
		/// キャッシュがリソースの待機を終わっているかどうか調べる
		/// </summary>
		/// <returns>すべての要求に結果が戻っている</returns>
		public bool IsLoadReady()
		{
			var labelBlock = CurrentLabelBlock;
			// With no block set yet, nothing is awaited.
			if (null == labelBlock) return true;

			var block = labelBlock.GetLabel(0);
			var name = labelBlock.JoinName(block);

			// A block with no stored group counts as ready, whether it has no files or was never
			// looked ahead.
			if (!LabelCaches.TryGetValue(name, out BridgeFileGroup group)) return true;

			if (group.IsCompleted) return true;

			// The task is checked and the wait logged only while the group is still loading; false
			// tells the caller to keep waiting.
			fileLoadTask.CheckTask();
			Debug.Log("CheckCacheReady : cache loading : " + name);

			return false;
		}

		/// <summary>
		/// メインスレッドで処理を行う要求があるか調べる
		/// </summary>
		/// <returns>要求がある</returns>
		public bool IsWaitMainThreadProcess()
		{
			var labelBlock = CurrentLabelBlock;
			if (null == labelBlock) return false;

			var block = labelBlock.GetLabel(0);
			var name = labelBlock.JoinName(block);

			if (!LabelCaches.TryGetValue(name, out BridgeFileGroup group)) return false;

			return group.IsWaitMainThreadProcess;
		}

		/// <summary>
		/// メインスレッドで要求された処理を行う
		/// </summary>
		public void MainThreadProcess()
		{
			var labelBlock = CurrentLabelBlock;
			if (null == labelBlock) return;

			var block = labelBlock.GetLabel(0);
			var name = labelBlock.JoinName(block);

			if (LabelCaches.TryGetValue(name, out BridgeFileGroup group)) group.MainThreadProcess();
		}

		/// <summary>
		/// タスクの中でメインスレッドで処理を行う
		/// </summary>
		public void CallFromMainThread()
		{
			// Each queued object is passed to this callback, and a false result reports that it
			// was not handled on this call.
			BridgeBuffer.Call(obj => {
				switch (obj)
				{
					case BridgeUnityLoad bridgeUnityLoad:
						// Only one Unity load runs at a time; another one is reported as unhandled
						// while the flag is set.
						if (IsLoadingFileUnityAsync) return false;

						IsLoadingFileUnityAsync = true;
						bridgeUnityLoad.Load(data => {
							// The flag is cleared before the data is passed on, so code in that
							// callback already sees no load in progress.
							IsLoadingFileUnityAsync = false;
							bridgeUnityLoad.Callback(data);
						});
						break;
					case BridgeText bridgeText:
						DalraDor.Log(bridgeText.Text);
						break;
				}

				return true;
			});
		}

		/// <summary>
		/// MainThreadに処理を移譲するオブジェクトを登録する
		/// </summary>
		/// <param name="obj">BridgeText か BridgeUnityLoad</param>
		public void AddBridgeObject(object obj)
		{
			BridgeBuffer.Add(obj);
		}

		/// <summary>
		/// 指定ラベルがキャッシュされているか調べる
		/// </summary>
		/// <param name="label">ラベル</param>
		/// <param name="group">取得できたらキャッシュが入る</param>
		/// <returns>取得できたかどうか</returns>
		bool TryGetLabelCache(string label, out BridgeFileGroup group)
		{
			if (LabelCaches.TryGetValue(label, out group)) return true;

			group = null;
			return false;
		}

		/// <summary>
		/// ラベル内のファイルに対応したBridgeFileAsyncを作成する
		/// </summary>
		/// <param name="tagName">TAG名</param>
		/// <param name="cacheName">ファイル名</param>
		/// <returns>作成したBridgeFileAsync</returns>
		BridgeFileBase CreateBridgeFile(string tagName, string cacheName)
		{
			switch (tagName)
			{
				// Only the IMAGE tag makes a file; any other tag gives null, and CreateLabelCache
				// skips it.
				case "IMAGE": return new BridgeFileAtx(cacheName, CurrentLabelName);
			}
			return null;
		}

		/// <summary>
		/// キャッシュファイルを作成して返す
		/// </summary>
		/// <param name="cacheName">ファイル名</param>
		/// <returns>作成したBridgeFileAsync</returns>
		BridgeFileBase CreateCacheFile(string cacheName)
		{
			// The name splits into a tag and a file name, and a name without a tag is not cached.
			// Only the file part is localized, and the key is rebuilt as the tag, a colon and the
			// localized name.
			var (tagName, fileName) = CommandModel.SplitFileName(cacheName);
			if (null == tagName) return null;

			fileName = LocalizePathManager.Instance.ConvertFileName(fileName);
			cacheName = tagName + ":" + fileName;

			var bridgeFile = CreateBridgeFile(tagName, cacheName);
			if (null == bridgeFile) return null;

			if (!TagCaches.TryGetValue(tagName, out TagCache tagCache))
			{
				tagCache = new TagCache(tagName);
				TagCaches[tagName] = tagCache;
			}

			// A file already held under its FileKey is reused rather than loaded again, but
			// AddFile still runs for it, once for each group holding it. RemoveLabelCache later
			// calls RemoveFile for each BridgeFileTag in a freed group.
			if (tagCache.Exists(bridgeFile))
			{
				/// あったら、登録していたものを返す
				bridgeFile = tagCache[bridgeFile.FileKey];
				tagCache.AddFile(bridgeFile);
			}
			else
			{
				// A new file is registered and queued, and the background load starts right away.
				tagCache.AddFile(bridgeFile);
				fileLoadTask.Add(bridgeFile);
				fileLoadTask.StartLoadingTaskAsync();
			}

			return bridgeFile;
		}

		/// <summary>
		/// ラベルキャッシュを作る
		/// </summary>
		/// <param name="block"></param>
		BridgeFileGroup CreateLabelCache(LabelBlocks.Block block)
		{
			// A block without a file list gets no group, so LookAhead stores nothing for it and
			// tries again on its next call.
			if (null == block.Files) return null;

			var group = new BridgeFileGroup();
			foreach (var cacheName in block.Files)
			{
				/// キャッシュファイルを登録する
				var asyncFile = CreateCacheFile(cacheName);
				if (null == asyncFile) continue;
				group.Add(asyncFile, false);
			}

			return group;
		}

		/// <summary>
		/// 指定名のラベルキャッシュを開放する
		/// </summary>
		/// <param name="key"></param>
		void RemoveLabelCache(string key)
		{
			if (!LabelCaches.TryGetValue(key, out BridgeFileGroup group)) return;

			// The group is unlisted first, and then each of its tagged files is taken out of its
			// tag cache.
			LabelCaches.Remove(key);
			foreach (var file in group.Files)
			{
				if (file is BridgeFileTag tagFile && TagCaches.TryGetValue(tagFile.TagName, out TagCache cache))
				{
					cache.RemoveFile(file);
				}
			}
		}

		/// <summary>
		/// 現在ブロック未満のラベルキャッシュを開放する
		/// </summary>
		/// <param name="currentLabel"></param>
		void RemoveOldLabelCache(List<string> currentLabel)
		{
			// Label names are split into name and number; only caches with the same name and a
			// smaller number are freed. For current "A",5: "A",3 goes, "A",5 and "B",1 stay. Past the
			// scene's last step the label is empty, and nothing is freed.
			if (currentLabel.Count < 2 || !int.TryParse(currentLabel[1], out int currentValue)) return;

			var removeKeys = new List<string>();
			foreach (var cache_pair in LabelCaches)
			{
				var cache_label = CurrentLabelBlock.SplitName(cache_pair.Key);
				if (currentLabel[0] != cache_label[0]) continue;
				if (!int.TryParse(cache_label[1], out int nowValue)) continue;
				if (nowValue >= currentValue) continue;

				// Keys are collected first and removed afterward, because RemoveLabelCache changes
				// the dictionary that is being enumerated.
				removeKeys.Add(cache_pair.Key);
			}
			foreach (var key in removeKeys)
			{
				RemoveLabelCache(key);
			}
		}

		/// <summary>
		/// 指定されたブロックから先を読み込む
		/// </summary>
		/// <param name="labelBlock">基準値</param>
		/// <param name="offset">0 基準値の次 1 基準値の次の次</param>
		public void LookAhead(LabelBlocks labelBlock, int offset = 0)
		{
			// Stored first, because the readiness and main-thread checks all read it.
			CurrentLabelBlock = labelBlock;

			var block = labelBlock.GetLabel(offset);
			var current_block = block;
			var currentBlockName = labelBlock.JoinName(block);
			SingletonClass<DevelopManager>.Instance.DebugInfo?.SetScriptStep(currentBlockName);

			// index runs from 0 to LookAheadCount inclusive, so with 2 the blocks at offset,
			// offset+1 and offset+2 are covered.
			for (int index = 0; index <= LookAheadCount; ++index)
			{
				block = labelBlock.GetLabel(offset + index);
				var blockName = labelBlock.JoinName(block);

				var labelBlockEntity = labelBlock[blockName];
				// A missing block ends the walk, as happens past the last label.
				if (null == labelBlockEntity) break;

				// Blocks already cached are skipped, but the walk goes on to later ones.
				if (LabelCaches.ContainsKey(blockName)) continue;

				currentBlockName = blockName;
				// Holds the index of the last block that got a new cache in this call.
				CurrentLabelIndex = index;
				var group = CreateLabelCache(labelBlockEntity);
				if (null != group) LabelCaches[blockName] = group;
			}

			// Old caches are freed relative to the block at offset, not the furthest block read
			// ahead.
			RemoveOldLabelCache(current_block);
		}

		/// <summary>
		/// キャッシュをすべて解放する
		/// </summary>
		/// <param name="labelBlock"></param>
		public void ClearLookAhead(LabelBlocks labelBlock)
		{
			// Every file of every tag cache is disposed before both tables are emptied.
			foreach (var tagCache in TagCaches.Values)
			{
				var keys = tagCache.Keys;
				foreach (var key in keys)
					tagCache[key]?.Dispose();
				tagCache.Clear();
			}

			TagCaches.Clear();
			LabelCaches.Clear();
		}

		/// <summary>
		/// キャッシュしてあるファイルを取得する
		/// </summary>
		/// <param name="fileName"></param>
		/// <returns>キャッシュがあった場合は BridgeFile / なかったらnull</returns>
		public BridgeFileBase CacheReadFile(string tagName, string fileName)
		{
			if (TagCaches.TryGetValue(tagName, out TagCache tagCache))
			{
				// A miss logs the requested name and every key the tag holds, to show what was
				// searched. A tag that has no cache returns null without logging.
				var bridgeFile = tagCache[fileName];
				if (null != bridgeFile) return bridgeFile;

				var keys = tagCache.Keys;

				var sb = new StringBuilder();
				sb.Append("cache search [" + fileName + "] :");

				foreach (var key in keys)
				{
					sb.Append(' ');
					sb.Append(key);
				}
				DalraDor.Log(sb.ToString());
			}

			return null;
		}
	}
}
