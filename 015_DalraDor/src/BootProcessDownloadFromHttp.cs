/*
 * A boot step that opens the config package synchronously and then hands off to an add-on
 * component found at AddOn/DownloadPackages, which downloads the remaining packages. Update polls
 * the add-on's exit code: 0 opens the other packages and sorts them again, and any other code
 * quits the application. If the objects are missing, the step ends at once with only the config
 * package open.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;
using DalraDor.File;
using DalraDor.Input;
using DalraDor.AddOn;

namespace DalraDor
{
    // 起動処理(パッケージ取得)
    public class BootProcessDownloadFromHttp : BootProcess
    {
        public override bool IsEnd { get { return	isEnd; } }

        public override void Dispose()
        {
        }
        
        public override void Initialize()
		{
			string	gamePath = DalraDor.Instance.GetCurrentDataPath();
			string	password = "<package-password>";
			// configファイルだけの暗号ファイルを最初に開く
			InitializePackage("", gamePath, password);
			// パッケージのダウンロード
			// "DownloadPackages"
			GameObject	addOnObject = GameObject.Find("AddOn");
			// Without the add-on object the step ends immediately and RemainPackage is never
			// called.
			if (addOnObject == null)
			{
				isEnd = true;
				return;
			}

			Transform	childTransform = addOnObject.transform.Find("DownloadPackages");
			if (childTransform == null)
			{
				isEnd = true;
				return;
			}
			GameObject	childObject = childTransform.gameObject;
			// If the component is missing, childGameObject stays null and the next Update ends the
			// step.
			if (childObject != null)
			{
				childGameObject = childObject.GetComponent<AddOnGameObject>();
				if (childGameObject != null)
				{
					childGameObject.Initialize(null);
				}
			}
        }

        public override void Start()
        {
        }

        public override void Update()
        {
			if (childGameObject == null)
			{
				isEnd = true;
				return;
			}
			// -1 means the add-on is still running.
			if (childGameObject.GetExitCode() != -1)
			{
				// 終了コードにより処理を分ける
				int	exitCode = childGameObject.GetExitCode();
				childGameObject.Exit();
				// Cleared after Exit so the finished add-on is not polled again.
				childGameObject = null;
				if (exitCode == 0)
				{
					// ダウンロード成功
					string	gamePath = DalraDor.Instance.GetCurrentDataPath();
					string	password = "<package-password>";
	
					// 残りを文字コード順で開く
					RemainPackage("", gamePath, password);
				}
				else
				{
					// ダウンロード失敗
					Application.Quit();
				}
				// The step ends on both paths, including after a quit is requested.
				isEnd = true;
			}
        }
		
		//外部からパッケージファイルを開くの呼び出す
		//folder == ""でなければ basePath + "folder/"フォルダ以下の"*.irsysPack"  basePath + "plugin/folder/"フォルダ以下の"*.dll"
		//folder == ""ならば basePath + "*.irsysPack"  basePath + "plugin/"フォルダ以下の"*.dll"
		//文字コード順で開く
		public void InitializePackage(string folder, string basePath, string password)
		{
			// Only the first call does anything; later calls return at once because packageManager
			// is already set.
			if (packageManager != null)
			{
				return;
			}
			packageManager = SingletonClass<PackageManager>.Instance;
			packagePassword = password;
			// Only config-prefixed packages are opened here; RemainPackage opens the rest.
			foreach (string packageFile in packageManager.GetPackages(folder, basePath ,password))
			{
				if (IsInitialPackage(packageFile))
				{
					OpenPackage(packageFile);
				}
			}
			//ここで文字コード順に並び替える
			packageManager.SortPackages();
			// The folder table is read after the sort.
			SingletonClass<FileManager>.Instance.ReadInfoTable("config/folder.json");
		}


		//取得したパッケージファイルを文字コード順で開く
		public void RemainPackage(string folder, string basePath, string password)
		{
			// Relies on InitializePackage having set packageManager and packagePassword.
			foreach (string packageFile in packageManager.GetPackages(folder, basePath, password))
			{
				if (IsInitialPackage(packageFile) == false)
				{
					OpenPackage(packageFile);
				}
			}

			//ここで文字コード順に並び替える
			packageManager.SortPackages();
		}


        //----------------------------------------------------
        //configファイルだけ入っているかどうか
        //----------------------------------------------------
        private bool IsInitialPackage(string file)
		{
			// Strips any directory and compares in lower case, so "Data/Config.irsysPack" matches,
			// as does any other name that begins with config.
			int	index = file.LastIndexOf('/');
			if (index >= 0)
			{
				file = file.Substring(index + 1);
			}
			file = file.ToLower();

			//config.irsysPackのみ
			if (file.StartsWith("config"))
			{
				return	true;
			}

			return	false;
		}

		//アーカイブファイルを同期で開く
		private void OpenPackage(string file)
		{
			packageManager.OpenPackage(file, "", false, packagePassword);
		}

		//アーカイブファイルを非同期で開く
		private void OpenPackage(string file, Action<bool> callback)
		{
			packageManager.OpenPackageCallback(callback, file, "", false, packagePassword);
		}

        private bool isEnd = false;
        
        private AddOnGameObject	childGameObject = null;
        
        //----------------------------------------------------
        //アーカイブファイル管理
        //----------------------------------------------------
        private PackageManager	packageManager = null;
		private string			packagePassword = null;
    }
}
