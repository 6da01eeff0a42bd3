using System;
using System.IO;
using System.Collections.Generic;

namespace DalraDor.File
{
	/**
	 * ファイルキャッシュ
	 */
	public class FileCache
	{
		/** キャッシュファイルリスト */
		private Dictionary<string, CacheFileInfo> Files = new Dictionary<string, CacheFileInfo>();

		/** キャッシュ順番リスト */
		private LinkedList<CacheFileInfo> CacheOrder = new LinkedList<CacheFileInfo>();

		/** キャッシュ操作の排他用 */
		private readonly object SyncObject = new object();

		/** キャッシュサイズ */
		public int CacheSize { get; protected set; } = 0;
		/** １キャッシュメモリ上限値 */
		public int CacheLimit { get; protected set; } = 100 * 1024 * 1024;

		/** タグ名 */
		public string TagName { get; protected set; }
		/** タグ情報 */
		private FileTag FileTag;

		/**
		 * コンストラクタ
		 * @param tagName タグ名
		 */
		public FileCache(string tagName)
		{
			TagName = tagName;
			FileTag = new FileTag(tagName, "");
		}

		/**
		 * キャッシュファイル情報を生成する
		 * @param TagName タグ名
		 * @param fileName ファイルネーム
		 * @return キャッシュファイル
		 */
		protected virtual CacheFileInfo CreateCacheFileInfo(string TagName, string fileName)
		{
			return new CacheFileInfo(TagName, fileName);
		}

		/**
		 * ファイルを読み込む
		 * @param path ファイルパス
		 * @return キャッシュしているファイルの情報
		 */
		public FileMem Read(string path)
		{
			var info = Find(CacheFileInfo.FilenameToKey(path));
			if (info == null) {
				// 見つからなかった
				return null;
			}

			ToFirst(info);

			return info.Read();
		}

		/**
		 * ファイル情報を読み込む
		 * @param path ファイルパス
		 * @return キャッシュしているファイルの情報
		 */
		public CacheFileInfo ReadInfo(string path)
		{
			var info = Find(CacheFileInfo.FilenameToKey(path));
			if (info == null) {
				// 見つからなかった
				return null;
			}

			ToFirst(info);

			info.Read();

			return info;
		}

		/**
		 * ファイルを開く。ファイルが見つからない場合はnullを返す。
		 * @param fileNames ファイル名候補(拡張子付き)
		 * @return フルパスファイル名
		 */
		public string Open(string[] fileNames)
		{
			// The tag is built from the first candidate, so fileNames must not be empty. Existence
			// is checked against all candidates.
			var file = new FileTag(TagName, fileNames[0]);
			var fileName = file.GetExistFile(fileNames);
			if (fileName == null) {
				return null;
			}
			var key = CacheFileInfo.FilenameToKey(fileName);
			
			lock (SyncObject) {
			// キャッシュを探す
			var info = Find(key);
			if (info == null) {
				// 見つからなかったので生成してロードする
				info = CreateCacheFileInfo(TagName, fileName);
				// The entry is registered under its key before loading starts, so a second Open
				// for the same name finds it instead of loading again.
				Files[info.Key] = info;

				// Size is added to CacheSize only when loading finishes, on the loading task, and
				// eviction runs there too. Entries still loading do not count toward the limit.
				info.Load(new Action(()=> {
					lock (SyncObject) {
						int size = info.Size;
						CacheSize += size;
						AdjustmentCacheSize();
					}
				}));
			}

			// The count and order are updated for new and cached entries alike. An entry becomes
			// evictable only after every Open is matched by a Close.
			info.CountUp();
			ToFirst(info);
			}
			
			return fileName;
		}

		/**
		 * ファイルを閉じる
		 * @param fileName ファイル名
		 */
		public void Close(string fileName)
		{
			var info = Find(CacheFileInfo.FilenameToKey(fileName));
			if (info == null) {
				return;
			}
			lock (SyncObject) {
			info.CountDown();
			}
		}

		/**
		 * キャッシュファイルから探す
		 * @param path ファイルパス
		 * @return 探したキャッシュファイル
		 */
		private CacheFileInfo Find(string path)
		{
			// Only lower-cases the argument. Entries are stored under FilenameToKey form, so
			// callers must pass that form to match.
			string key = path.ToLower();
			lock (SyncObject) {
			if (Files.TryGetValue(key, out var info)) {
				return info;
			}
			}
			return null;
		}

		/**
		 * キャッシュ順番リストの先頭にもっていく
		 * @param info キャッシュファイル
		 */
		private void ToFirst(CacheFileInfo info)
		{
			// The most recently used entry sits at the front. Eviction walks from the back.
			lock (SyncObject) {
			CacheOrder.Remove(info);
			CacheOrder.AddFirst(info);
			}
		}

		/**
		 * キャッシュサイズを調整する
		 */
		private void AdjustmentCacheSize()
		{
			// Stops when nothing can be dropped, so CacheSize may stay above CacheLimit while
			// every entry is loading or open.
			while (CacheSize > CacheLimit) {
				if (!DropCache()) {
					return;
				}
			}
		}

		/**
		 * 古くなったキャッシュを削除する
		 * @return キャッシュを削除したらtrue
		 */
		private bool DropCache()
		{
			// Walks from oldest to newest and drops only the first entry that is neither loading
			// nor open, one entry per call.
			for (var node = CacheOrder.Last; node != null; node = node.Previous) {
				CacheFileInfo info = node.Value;
				
				if (info.IsLoading) {
					// ロード中のものはスキップ
					continue;	// さらに before 側を捜査する
				}
				if (info.OpenCount != 0) {
					// 開いている可能性があるのでスキップ
					continue;	// さらに before 側を捜査する
				}

				// キャッシュとして削除可能なのでキャッシュから削除
				CacheSize -= info.Size;
				CacheOrder.Remove(node);
				Files.Remove(info.Key);
				return true;
			}
			return false;
		}
	}

	/**
	 * ATXイメージファイルキャッシュ情報
	 */
	public class AtxCacheFileInfo : CacheFileInfo
	{
		private bool IsExpandAtx = false;
		private AtxImage atxImage = null;

		/**
		 * コンストラクタ
		 * @param tag タグ名
		 * @param path ファイルパス
		 */
		public AtxCacheFileInfo(string tag, string path) : base(tag, path)
		{
		}

		/**
		 * ファイルを返す
		 */
		public override FileMem Read()
		{
            if (IsLoading)
            {
                LoadingTask?.Wait();
            }
			return File;
		}

		/**
		 * ATXイメージを返す
		 */
		public AtxImage GetAtxImage()
		{
			if (atxImage != null) {
				return atxImage;
			}

			Read();

			return atxImage;
		}

		/**
		 * ロード後の処理
		 * @param data 展開データ
		 * @param callback ロード完了時コールバック
		 */
		protected override void PostLoad(byte[] data, Action callback)
		{
			// In the expanding branch the image is decoded before IsLoading is cleared, so a Read
			// that waits on the task then finds atxImage set.
			if (!IsExpandAtx) {
				base.PostLoad(data, callback);
			} else {
				var atx = new AtxImage();
				atx.Load(data);
				atxImage = atx;
				IsLoading = false;
				callback?.Invoke();
			}
		}
	}

	/**
	 * ATXイメージファイルキャッシュ
	 */
	public class AtxFileCache : FileCache
	{
		/**
		 * コンストラクタ
		 * @param tagName タグ名
		 */
		public AtxFileCache(string tagName) : base(tagName)
		{
		}

		/**
		 * キャッシュファイル情報を生成する
		 * @param TagName タグ名
		 * @param fileName ファイルネーム
		 * @return キャッシュファイル
		 */
		protected override CacheFileInfo CreateCacheFileInfo(string TagName, string fileName)
		{
			// The only change from the base cache: every Open creates an AtxCacheFileInfo.
			return new AtxCacheFileInfo(TagName, fileName);
		}
	}
}
