/*
 * Holds the language table loaded from a package file and the player's chosen language ID kept in
 * save data, and pushes the chosen language to the localization path and scene managers.
 * LoadLanguageSetting has to run before LoadLanguageConfig, because the latter looks IDs up in
 * LanguageTable. Applying a language also rebuilds the set of files that must be reloaded, which
 * IsNeedReload answers. ChangeLanguageFromID raises ChangeLanguageEvent only after that set is
 * rebuilt. Convert swaps the language macro in resource paths for the current language's prefix.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

using DalraDor.Localize;

using DalraDor.Save;
using DalraDor.File;


namespace DalraDor.Config
{
    public class Language
    {
        public LanguageTable LanguageTable;
        LanguageSeting LanguageSetting;

        const string configName = "LanguageSeting.json";
        const string macro = "%LANG%";

        //-------------------------
        // 言語設定が変更された時のイベント
        public delegate void ChangeLanguageEventHandler();    // デリゲートの定義
        public event ChangeLanguageEventHandler ChangeLanguageEvent = null;

        HashSet<string> ReloadList = new HashSet<string>();

        //-------------------------
        // 言語テーブルの読み込み
        public void LoadLanguageSetting(string filename)
        {
            // The file handle is disposed on leaving the using block. A missing file or null text
            // leaves LanguageTable as it was, and the null check below then replaces a null table
            // with an empty one.
            using (File.File file = PackageManager.Instance.SearchFile(filename, true))
            {
                if (file != null)
                {
                    string text = file.ReadString();
                    if (text != null)
                    {
                        LanguageTable = JsonUtility.FromJson<LanguageTable>(text);
                    }
                }
            }
            //  見つからない場合はとりあえず適当な値にしておく
            if (LanguageTable == null)
            {
                LanguageTable = new LanguageTable();
            }
        }


        //-------------------------
        // 言語設定の読み込み
        public void LoadLanguageConfig(SaveIO saveIO)
        {
            //  セーブデータに言語情報がある場合は読み込む
            if (saveIO.IsExist(configName))
            {
                string json = saveIO.ReadString(configName, false);
                LanguageSetting = JsonUtility.FromJson<LanguageSeting>(json);
            }
            //  無い場合は言語テーブルに従ってデフォルト値で生成
            if (LanguageSetting == null)
            {
                LanguageSetting = new LanguageSeting();
                // With no saved setting, the ID comes from the table entry that LanguageTable.Find
                // returns for the OS language reported by Application.systemLanguage.
                LanguageTable.LanguageInfo info = LanguageTable.Find(Application.systemLanguage);
                LanguageSetting.CurrentID = info.id;
            }
            //  もし言語数が減っていた場合は、存在する言語に上書きしていく
            LanguageSetting.CurrentID = CheckLanguageInclude(LanguageSetting.CurrentID);
            //  読み込んだ場合は、言語設定を有効にする
            SetCurrentLanguage();
        }

        //-------------------------
        // 言語設定の保存
        public void SaveLanguageConfig(SaveIO saveIO)
        {
            string json = JsonUtility.ToJson(LanguageSetting);
            saveIO.WriteString(configName, json, false);
        }


        //-------------------------
        // 現在の言語の取得
        public LanguageTable.LanguageInfo GetCurrent()
        {
            //  該当データが無い場合は、NULLを返す
            if (this.LanguageTable == null || LanguageSetting == null)
            {
                return null;
            }
            return this.LanguageTable.Find(LanguageSetting.CurrentID);
        }

        //-------------------------
        // 言語を変更する
        public bool ChangeLanguageFromID(int id)
        {
            // Returns false without raising the event when nothing is loaded or the ID equals the
            // current one, so re-selecting the active language triggers no reload.
            if (this.LanguageTable != null && LanguageSetting != null && LanguageSetting.CurrentID != id)
            {
                LanguageSetting.CurrentID = id;
                SetCurrentLanguage();
                ChangeLanguageEvent?.Invoke();
                return true;
            }
            return false;
        }

        //-------------------------
        // 現在の言語を取得する
        public int GetCurrentID()
        {
            if (this.LanguageTable != null && LanguageSetting != null)
            {
                return LanguageSetting.CurrentID;
            }
            return -1;
        }

        //-------------------------
        // String内の変換を実行
        public string Convert(string src)
        {
            // マクロが記録されていない場合は変換をしない
            if (src.IndexOf(macro[0])==-1)
            {
                return src;
            }
            LanguageTable.LanguageInfo info = GetCurrent();
            if (info==null)
            {
                return src;
            }
            return src.Replace(macro, info.prefix);
        }

        // マクロが存在するか簡易判定
        public bool IsMacroInclude(string src)
        {
            return !(src.IndexOf(macro) == -1);
        }


        //-------------------------
        // 言語変更の時に再読み込みが必要なファイルかを取得
        public bool IsNeedReload(string file)
        {
            // Matching ignores case, because both the stored names and the query are lower-cased.
            return ReloadList.Contains(file.ToLower());
        }
        
        

        //-------------------------
        // 再読み込みが必要なファイルをListに追加していく
        private void RegistReloadList(string[] reloadFileList)
        {
            ReloadList.Clear();

            // 言語別に指定されたリソース
            foreach (string value in reloadFileList)
            {
                if (!ReloadList.Contains(value.ToLower()))
                {
                    ReloadList.Add(value.ToLower());
                }
            }
        }

        //-------------------------
        // 言語設定を書きこみ
        private void SetCurrentLanguage()
        {
            // An ID of -1 applies nothing, leaving the reload list and both managers as they were.
            if (LanguageSetting.CurrentID!=-1)
            {
                // The ID is cast straight to LanguageType, so table IDs must match that enum's
                // values; the file names SetLanguage returns become the new reload list.
                string[] value = LocalizePathManager.Instance.SetLanguage((LanguageType)LanguageSetting.CurrentID);
                RegistReloadList(value);
                LocalizeSceneManager.Instance.SetLanguages(new LanguageType[]{(LanguageType)LanguageSetting.CurrentID});

                UnityEngine.Debug.Log($"ChangeLanguage : {(LanguageType)LanguageSetting.CurrentID}");
            }
        }


        /// <summary>
        /// Replaces an ID with the id of the entry LanguageTable.Find returns for it, so the stored
        /// ID follows whatever the table resolves it to.
        /// </summary>
        private int CheckLanguageInclude(int current)
        {
            LanguageTable.LanguageInfo info = this.LanguageTable.Find(current);
            return info.id;
        }
    }
}
