/*
 * Holds one cached file. Load starts a background Task that reads the bytes through FileManager,
 * records their length, wraps them in a FileMem and then calls PostLoad. PostLoad clears IsLoading
 * and runs the caller's callback, and subclasses can override it to add their own processing. Read
 * blocks on that task while loading is still flagged. An open count, raised by CountUp and lowered
 * by CountDown, tells the owner whether the entry is still in use. Key is built from the file name
 * alone, so lookups ignore the directory, the extension and letter case.
 */
using System;
using System.Threading.Tasks;
using System.IO;

namespace DalraDor.File
{
	/**
	 * キャッシュファイル情報
	 */
	public class CacheFileInfo
	{
		/** ファイルネーム(readはフルパス固定) */
		private string FileName;

		/** タグネーム */
		private string TagName;

		/** キャッシュデータ */
		public FileMem File { get; protected set; } = null;
		/** ロードタスク */
		protected Task LoadingTask = null;
		/** ロード完了コールバック */
		private Action LoadedCallback = null;
		/** キャッシュデータサイズ */
		public int Size { get; protected set; } = 0;
		/** ロード中フラグ */
		public bool IsLoading { get; protected set; } = false;

		/** キャッシュ検索キー(拡張子なしの小文字ファイル名) */
		public string Key { get; protected set; }

		/** オープンカウント */
		public int OpenCount { get; protected set; } = 0;

		/**
		 * コンストラクタ
		 * @param tag タグ名
		 * @param path ファイルパス
		 */
		public CacheFileInfo(string tag, string path)
		{
			TagName = tag;
			FileName = path;
			Size = 0;
			IsLoading = false;
			// Example: "data/Img.PNG" gives the key "img", so the same name under another folder
			// or extension maps to the same key.
			Key = FilenameToKey(path);
		}

		/**
		 * ファイルをロードしメモリ上に展開しキャッシュへ格納
		 * @param callback ロード完了時コールバック
		 */
		public void Load(Action callback = null)
		{
			LoadedCallback = callback;
			IsLoading = true;

			// This lambda runs on the task's thread, so Size, File and the callback are all set
			// off the caller's thread.
			LoadingTask = FileLoadingTask(data => {
				Size = data.Length;
				File = new FileMem(FileName, data, Package.PackageType.Unknown);
				// The task clears itself before PostLoad clears IsLoading, which is why Read
				// guards its Wait with the ?. operator.
				LoadingTask = null;

				PostLoad(data, LoadedCallback);
			});
			// FileLoadingTask returns an unstarted Task, so nothing is read until Start is called
			// here.
			LoadingTask.Start();
		}

		/**
		 * ロード後処理
		 * @param data 展開データ
		 * @param callback ロード完了時コールバック
		 */
		protected virtual void PostLoad(byte[] data, Action callback)
		{
			IsLoading = false;
			callback?.Invoke();
		}

		/**
		 * ロード完了していない場合はロード完了まで待つ
		 * @return キャッシュデータ
		 */
		public virtual FileMem Read()
		{
			if (IsLoading) {
				LoadingTask?.Wait();
			}
			return File;
		}

		/**
		 * ファイル読み込みタスクを生成する
		 * @param callback コールバック
		 */
		private Task FileLoadingTask(Action<byte[]> callback)
		{
			return new Task(()=>
			{
				var data = FileManager.Instance.ReadBytes(TagName, FileName);
				callback(data);
			});
		}

		/**
		 * オープンカウントをクリアする（0にリセット）
		 */
		public void ClearCount()
		{
			OpenCount = 0;
		}

		/**
		 * オープンカウントをアップする
		 */
		public void CountUp()
		{
			OpenCount++;
		}

		/**
		 * オープンカウントをダウンする
		 * @return カウントが1以下ならクリアしてtrue
		 */
		public bool CountDown()
		{
			// Prefix decrement. A count of 2 becomes 1 and returns false. A count of 1 becomes 0
			// and returns true. A count of 0 becomes -1, is reset to 0 and also returns true.
			int num = --OpenCount;
			if (num > 0) {
				return false;
			} else {
				ClearCount();
				return true;
			}
		}

		/**
		 * ファイル名をキャッシュ検索キーに変換する
		 * @param path パス(ファイル名)
		 * @return キー
		 */
		public static string FilenameToKey(string path)
		{
			return Path.GetFileNameWithoutExtension(path).ToLower();
		}
	}
}
