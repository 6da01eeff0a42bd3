/*
 * Plans and runs a stepwise copy from a source folder to a destination folder. CopyFileInfo
 * inspects one path as it is constructed, deciding whether the path is a directory, whether it
 * exists and how many bytes it holds. CopyProgress collects such entries through AddFile or a
 * recursive directory walk. It rejects paths outside the source, duplicates and missing paths, and
 * keeps a running total size. The caller drives the copy: StartCopy, then repeated NextInfo
 * followed by Copy until NextInfo returns null, with progress counters and the error list updated
 * along the way.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace DalraDor.File
{
	/**
	 * コピーファイル情報
	 */
	public class CopyFileInfo
	{
		/** ファイルパス */
		public string FilePath { get; private set; } = null;
		/** 相対ファイルパス */
		public string RelativePath { get; private set; } = null;
		/** ファイル情報 */
		public FileInfo Info { get; private set; } = null;
		/** ファイルサイズ */
		public long FileSize { get; private set; } = 0;
		/** ファイルまたはディレクトリが存在しているか */
		public bool IsExist { get; private set; } = false;
		/** ファイルパスがディレクトリ指定か */
		public bool IsDirectory { get; private set; } = false;

		/**
		 * コンストラクタ
		 */
		public CopyFileInfo()
		{
		}

		/**
		 * コンストラクタ
		 * @param path 格納するファイルパス
		 */
		public CopyFileInfo(string path)
		{
			FilePath = path;

			// Existence, kind and size are read once here and are not refreshed later.
			GetInformation();
		}

		/**
		 * 相対ファイルパスを格納する
		 * @param path 相対ファイルパス
		 */
		public void SetRelativePath(string path)
		{
			RelativePath = path;
		}

		/**
		 * 情報を取得格納する
		 */
		private void GetInformation()
		{
			// 格納されていない場合は何もしない
			//
			if (FilePath == null) {
				return;
			}

			// ファイルネームがなければディレクトリ扱い
			//
			var dirname = Path.GetFileName(FilePath);
			// A path ending in a separator has an empty file name. For example, "a/b/" yields "",
			// so the path is treated as a directory.
			IsDirectory = (dirname == string.Empty);

			// 存在確認
			//
			if (IsDirectory) {
				IsExist = Directory.Exists(FilePath);
			} else {
				IsExist = System.IO.File.Exists(FilePath);
				if (!IsExist) {
					// The assignment inside the condition stores the result. A path without a
					// trailing slash that names an existing directory is therefore still flagged
					// as a directory.
					if (IsExist = Directory.Exists(FilePath)) {
						IsDirectory = true;
					}
				}
			}

			Info = new FileInfo(FilePath);

			// ディレクトリはここまで
			//
			if (IsDirectory || !IsExist) {
				// Directories and missing paths keep FileSize at 0, so they add nothing to the
				// totals.
				return;
			}

			// ファイル情報
			//
			FileSize = Info.Length;
		}
	}

	/**
	 * コピー進行状況
	 */
	public class CopyProgress
	{
		/** ディレクトリが設定されているか */
		public bool IsEnableDirectory { get { return (DestinationDirectory != null && SourceDirectory != null); } }

		/** コピー予定ファイル数 */
		public int Count { get { return CopyFiles.Count; } }

		/** コピー先ディレクトリ */
		public string DestinationDirectory { get; private set; } = null;
		/** コピー元ディレクトリ */
		public string SourceDirectory { get; private set; } = null;

		/** ファイルサイズ（予定）合計 */
		public long TotalFileSize { get; private set; } = 0;

		/** コピーを完了しているデータサイズ */
		public long CopyFileSize { get; private set; } = 0;

		/** コピー残りファイル数(ディレクトリ含む) */
		public int RemainCount { get; private set; } = 0;

		/** コピー処理中フラグ */
		public bool IsInProgress { get; private set; } = false;

		/** エラー集積 */
		public List<string> Errors { get; private set; } = new List<string>();
		/** 最後のエラー(最新のエラー) */
		public string LastError { get; private set; } = null;

		/** コピーを行うファイルとサイズ */
		private List<CopyFileInfo> CopyFiles = new List<CopyFileInfo>();
		/** 読み込んだファイルとサイズのチェック辞書 */
		private Dictionary<string, bool> ExistFiles = new Dictionary<string, bool>();

		/** 現在のインデックス */
		private int currentIndex = -1;
		/** 現在のファイル情報 */
		private CopyFileInfo currentInfo = null;

		/**
		 * コンストラクタ
		 */
		public CopyProgress()
		{
		}

		/**
		 * エラー情報を全削除
		 */
		private void ClearError()
		{
			Errors.Clear();
			LastError = null;
		}

		/**
		 * エラーを追加
		 * @param msg エラー文
		 */
		private void AddError(string msg = null)
		{
			if (msg != null) {
				Errors.Add(msg);
			}
			// Calling with no message sets LastError to null without adding anything to Errors.
			LastError = msg;
		}

		/**
		 * クリア
		 */
		public void Clear()
		{
			CopyFiles.Clear();
			ExistFiles.Clear();
			ClearError();
			TotalFileSize = 0;
		}

		/**
		 * コピー元フォルダを設定する
		 * @param path フォルダパス
		 * @return 成功ならtrue
		 */
		public bool SetSourceDirectory(string path)
		{
			NormalizePath(ref path, true);

			// IsExistDirectory returns false once any files are queued, so the source and
			// destination folders cannot be changed after files have been added.
			if (IsExistDirectory(path)) {
				SourceDirectory = path;
				return true;
			} else {
				AddError($"コピー元フォルダが存在しません:{path}");
				return false;
			}
		}

		/**
		 * コピー先フォルダを設定する
		 * @param isCreate 作成にトライするならtrue
		 * @param path フォルダパス
		 * @return 成功ならtrue
		 */
		public bool SetDestinationDirectory(string path, bool isCreate = false)
		{
			NormalizePath(ref path, true);

			if (IsExistDirectory(path)) {
				DestinationDirectory = path;
				return true;
			}

			if (isCreate) {
				// The destination is accepted only if Utility.CreateDir reports success.
				if (Utility.CreateDir(path)) {
					DestinationDirectory = path;
					return true;
				}
			}

			AddError($"コピー先フォルダが存在しません:{path}");
			return false;
		}

		/**
		 * コピー先とコピー元を指定してコピーするファイル一覧を生成する
		 * @param isSubDir サブディレクトリもコピーするかどうか
		 * @return 問題なく終了したらtrue
		 */
		public bool SetAllFiles(bool isSubDir = true)
		{
			if (!IsEnableDirectory) {
				return false;
			}

			// Clear empties the queued list and duplicate keys before the rebuild, so SetAllFiles
			// replaces earlier additions instead of appending to them.
			Clear();

			return _AddAllFiles(SourceDirectory, isSubDir);
		}

		/**
		 * コピー先とコピー元を指定してコピーするファイル一覧に追加する
		 * @param dir ディレクトリパス
		 * @param isSubDir サブディレクトリもコピーするかどうか
		 * @return 問題なく終了したらtrue
		 */
		public bool AddAllFiles(string dir, bool isSubDir = true)
		{
			if (!IsEnableDirectory) {
				return false;
			}

			return _AddAllFiles(dir, isSubDir);
		}

		/**
		 * コピーするファイルを設定する
		 * @param path ファイルパス
		 */
		public bool AddFile(string path)
		{
			if (!IsEnableDirectory) {
				AddError("コピー元フォルダ、コピー先フォルダを設定してください");
				return false;
			}

			// No trailing slash is added here. Directory entries from the walk are then recognised
			// through CopyFileInfo's Directory.Exists fallback.
			NormalizePath(ref path);

			// コピー元ディレクトリにないファイルならNG
			if (!IsInSourceDirectory(path)) {
				AddError("検索フォルダ外 : " + path + " を追加しようとしました");
				return false;
			}

			// 検索キーに変換
			var key = path.ToLower();
			
			// すでに含んでいたらコピーしない
			if (ExistFiles.ContainsKey(key)) {
				AddError("すでに存在 : " + path);
				return false;
			}

			// ファイルを開く
			var info = new CopyFileInfo(path);
			
			// ファイルが開かなかったらNG
			if (!info.IsExist) {
				AddError("開けない : " + path);
				return false;
			}

			// ファイル情報を更新しておく
			TotalFileSize += info.FileSize;

			CopyFiles.Add(info);
			ExistFiles[key] = true;

			return true;
		}

		/**
		 * 進捗具合を確認しながらファイルをコピーする用：コピー開始
		 * @return 正常にはじまればtrue
		 */
		public bool StartCopy()
		{
			if (IsInProgress) {
				AddError("進行中です、開始できません");
				return false;
			}
			// コピーするファイルがなければスルー
			if (CopyFiles.Count == 0) {
				return false;
			}

			ClearError();
			// Starting at -1 makes the first NextInfo call land on index 0.
			currentIndex = -1;
			CopyFileSize = 0;
			RemainCount = CopyFiles.Count;
			IsInProgress = true;

			return true;
		}

		/**
		 * 進捗具合を確認しながらファイルをコピーする用：次のコピー情報を取得
		 * @return コピー情報（終了していたらnull)
		 */
		public CopyFileInfo NextInfo()
		{
			if (!IsInProgress) {
				return null;
			}

			// Running past the last entry ends the session. Later calls return null until
			// StartCopy is called again.
			if (++currentIndex >= CopyFiles.Count) {
				IsInProgress = false;
				return null;
			}

			// get info
			{
				var info = CopyFiles[currentIndex];

				// get relative path to info.
				var path = GetRelativePath(info.FilePath);
				info.SetRelativePath(path);
				currentInfo = info;

				return info;
			}
		}

		/**
		 * 進捗具合を確認しながらファイルをコピーする用：コピーする
		 * @return 正常終了したらtrue
		 */
		public bool Copy()
		{
			bool ret;
			if (!IsInProgress) {
				AddError("進行中の処理がありません");
				return false;
			}
			if (currentInfo == null) {
				AddError("コピー対象ファイルがありません");
				return false;
			}

			{
				var path = currentInfo.RelativePath;
				
				// copy
				if (currentInfo.IsDirectory) {
					// A directory entry is created rather than copied. The walk queues each
					// subdirectory before its files, so the directory exists before its files are
					// copied.
					ret = CreateDirectory(path);
				} else {
					ret = CopyFile(path);
				}
				// update info
				CopyFileSize += currentInfo.FileSize;
				RemainCount--;
				// Clearing the entry means Copy fails until NextInfo supplies the next one.
				currentInfo = null;
			}

			return ret;
		}

		/**
		 * パスがソースディレクトリ内か調べる
		 * @param path パス
		 * @return ソースディレクトリ内ならtrue
		 */
		private bool IsInSourceDirectory(string path)
		{
			if (SourceDirectory == null || path == null) {
				return false;
			}
			// The path must be strictly longer than SourceDirectory, so the source folder itself
			// is rejected.
			if (SourceDirectory.Length >= path.Length) {
				return false;
			}
			var src = path.Substring(0, SourceDirectory.Length);
			return SourceDirectory.EqualsLower(src);
		}

		/**
		 * パスが存在しているかチェックする
		 * @param path パス
		 * @return 存在していたらtrue
		 */
		private bool IsExistDirectory(string path)
		{
			if (CopyFiles.Count > 0) {
				return false;
			}

			var info = new CopyFileInfo(path);
			return (info.IsExist && info.IsDirectory);
		}

		/**
		 * パスの表記を整える
		 * @param path パス
		 * @param isDir パスはディレクトリを指しているか
		 */
		private void NormalizePath(ref string path, bool isDir = false)
		{
			if (string.IsNullOrEmpty(path)) {
				return;
			}

			path = path.Replace('\\', '/');
			if (isDir) {
				if (path[path.Length-1] != '/') {
					path = path + "/";
				}
			}
		}

		/**
		 * ソースディレクトリからの相対パスを得る
		 * @param path フルパス
		 * @return 相対パス
		 */
		private string GetRelativePath(string path)
		{
			// AddFile only queues paths that start with SourceDirectory, so this cut leaves just
			// the part below it.
			return path.Substring(SourceDirectory.Length);
		}

		/**
		 * コピー先とコピー元を指定してファイルをコピーする
		 * @param relativePath 相対ファイルパス
		 * @return コピー成功ならtrue
		 */
		private bool CopyFile(string relativePath)
		{
			var path_to = DestinationDirectory + relativePath;
			var path_from = SourceDirectory + relativePath;

			// The third argument to File.Copy is true, so an existing destination file is
			// overwritten.
			try {
				// 移動先に移動 / 上書きしてね
				System.IO.File.Copy(path_from, path_to, true); 
			} catch (UnauthorizedAccessException) {
				AddError($"{relativePath} : アクセスエラーでコピーできません");
				return false;
			} catch (IOException) {
				AddError($"{relativePath} : コピー中にIOエラーが発生しました");
				return false;
			} catch {
				// Any other exception type is also caught and recorded, so no exception leaves
				// this method.
				AddError($"{relativePath} : コピー中に不明なエラーが発生しました");
				return false;
			}
			return true;
		}

		/**
		 * ディレクトリ作成
		 * @param relativePath 相対ディレクトリパス
		 * @return 作成成功ならtrue
		 */
		private bool CreateDirectory(string relativePath)
		{
			var path = DestinationDirectory + relativePath;

			try {
				// CreateDirectory also creates any missing parent folders and succeeds if the
				// folder already exists.
				Directory.CreateDirectory(path);
			} catch {
				AddError($"{relativePath} : ディレクトリが作成できませんでした");
				return false;
			}
			return true;
		}

		/**
		 * コピー先とコピー元を指定してコピーするファイル一覧を追加する実装処理
		 * @param dirPath ディレクトリパス
		 * @param isSubDir サブディレクトリもコピーするかどうか
		 * @return 問題なく終了したらtrue
		 */
		private bool _AddAllFiles(string dirPath, bool isSubDir)
		{
			try {
				// ファイル追加
				var files = Directory.EnumerateFiles(dirPath);
				foreach (var subPath in files) {
					// AddFile's result is ignored here, so rejected files are only recorded in
					// Errors and do not fail the walk.
					AddFile(subPath);
				}

				// サブディレクトリへ再帰
				if (isSubDir) {
					var dirs = Directory.EnumerateDirectories(dirPath);
					foreach (var subPath in dirs) {
						// ディレクトリも追加する
						AddFile(subPath);
						var newSubPath = Path.Combine(dirPath, subPath);
						// A failing subdirectory stops the whole walk and returns false. Entries
						// queued before it stay in the list.
						if (!_AddAllFiles(newSubPath, isSubDir)) {
							return false;
						}
					}
				}
			} catch {
				AddError($"{dirPath} : ディレクトリ内のファイル検索中にエラーが発生しました");
				return false;
			}

			return true;
		}
	}
}
