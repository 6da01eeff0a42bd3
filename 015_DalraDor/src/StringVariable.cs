/*
 * Keeps a table of numbered string variables and expands "$str" followed by digits inside text
 * into their values, with an empty string for any unset number. Saving and loading are split by
 * the global numbers listed in ConfigData's system settings: Export and Import handle the per-play
 * entries and skip those numbers, while ImportGlobal writes only those numbers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DalraDor.Config;

namespace DalraDor
{
    /// <summary>
    /// ゲーム上に存在する文字列型の変数を管理するクラス.
    /// $string<N> のように使用する.
    ///
    ///
    /// 文字列は、 $string<N> で置き換え, TFFファイルで登録されているシステム変数を使用して差し替えを行う.
    /// char_name という名前のものを使用する時は、 TFF に var_char_name=<N> を記述して N にインデックス番号を記述.
    /// その作業を自動的に行スクリプト <bind_string.exe> を使用して入力する.
    /// </summary>
    public class StringVariable : SingletonClass<StringVariable>
    {
        #region 保存する
        /// <summary>
        /// 変数テーブル.
        /// </summary>
        Dictionary<int, string> VariableTable = new Dictionary<int, string>();
        #endregion

        public void SetVariable(int no, string str)
        {
            // Null acts as deletion, so a later GetVariable on this number returns an empty
            // string.
            if(str == null)
            {
                if (VariableTable.ContainsKey(no))
                {
                    VariableTable.Remove(no);
                }
                return;
            }

            // Overwrites an existing value, since Add alone would throw on a duplicate key.
            if(VariableTable.ContainsKey(no))
            {
                VariableTable[no] = str;
                return;
            }
            VariableTable.Add(no, str);
        }

        public string GetVariable(int no)
        {
            if(VariableTable.ContainsKey(no))
            {
                return VariableTable[no];
            }
            // Unset numbers expand to nothing, so the text around them is kept as is.
            return "";
        }

        /// <summary>
        /// 文字列中の $str<N> を変数の内容に置き換える.
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        public string Convert(string src)
        {
            int idx = 0;
            // Text without any marker is returned as the same instance, without building a new
            // string.
            if(!src.Contains("$str"))
            {
                return src;
            }
            int pos;
            string new_src = "";
            // Scans from idx, copying the text between markers and then each value; for example
            // "a$str12b" with variable 12 set to "X" copies "a", reads the digits "12", appends
            // "X", sets idx to 7 and finally appends "b", giving "aXb".
            while((pos = src.IndexOf("$str", idx)) != -1)
            {
                if (idx < pos)
                {
                    new_src += src.Substring(idx, (pos - idx));
                }
                string bindNumber = "";
                int i = 0;
                // Collects the run of ASCII digits right after the four characters of "$str"; i
                // ends as the count of digits read.
                for (; (src.Length > (pos + 4 + i)); i++)
                {
                    int v = (pos + 4 + i);
                    if (src[v] < '0' || src[v] > '9')
                    {
                        break;
                    }
                    else
                    {
                        bindNumber += src[v];
                    }
                }

                // A marker with no digits after it is kept as plain text.
                if (bindNumber.Length == 0)
                {
                    // For example "$string" keeps "$str" here, and the following "ing" is copied
                    // as plain text on the next pass.
                    new_src += "$str";
                    idx = (pos + 4);
                    continue;
                }
                int no = int.Parse(bindNumber);
                string bindStr = GetVariable(no);

                // 結合
                new_src += bindStr;

                // Resumes after the marker and its digits, so the digits are never copied into the
                // output a second time.
                idx = (pos + 4 + i);
            }
            // Appends whatever follows the last marker.
            if (idx < src.Length)
            {
                new_src += src.Substring(idx);
            }
            return new_src;
        }

        /// <summary>
        /// 初期化済みの変数をエクスポート. 主にチェックポイント処理から使用する. 
        /// Platform/ConfigData を参照する必要があるため、ここでは初期化しない.
        /// </summary>
        public Dictionary<int, string> Export()
        {
            // なるべくパッケージ依存しないように、ゴミ情報を省く処理をしている.
            Dictionary<int, string> data = new Dictionary<int, string>(VariableTable);
            // フレームワークによる取り決め情報はなるべくかかわらせない
            int[] globalInfo = ConfigData.Instance.SystemSetting.globalStrVarNo;
            // Global numbers are dropped from the copy, so a checkpoint holds only per-play
            // strings.
            if (globalInfo != null)
            {
                foreach (var index in globalInfo)
                {
                    if (data.ContainsKey(index))
                    {
                        data.Remove(index);
                    }
                }
            }
            return data;
        }

        /// <summary>
        /// 変数をインポート. 主にロード時に使う.
        /// Platform/ConfigData を参照する必要があるため、ここでは初期化しない.
        /// </summary>
        public void Import(Dictionary<int, string> data)
        {
            int[] globalInfo = ConfigData.Instance.SystemSetting.globalStrVarNo;
            // With no global list configured, the loaded data replaces the whole table.
            if(globalInfo == null)
            {
                VariableTable.Clear();
                VariableTable = new Dictionary<int, string>(data);
                return;
            }

            // Otherwise entries are merged: global numbers keep their current values, and numbers
            // absent from data keep theirs too.
            foreach (var item in data)
            {
                if (globalInfo.Contains(item.Key))
                {
                    continue;
                }
                VariableTable[item.Key] = item.Value;
            }
        }

        /// <summary>
        /// グローバル変数をエクスポート.
        /// </summary>
        public Dictionary<int, string> ExportGlobal()
        {
            // なるべくパッケージ依存しないように、ゴミ情報を省く処理をしている.
            Dictionary<int, string> data = new Dictionary<int, string>(VariableTable);
            // フレームワークによる取り決め情報はなるべくかかわらせない
            int[] globalInfo = ConfigData.Instance.SystemSetting.globalStrVarNo;
            if (globalInfo != null)
            {
                foreach (var index in globalInfo)
                {
                    if (VariableTable.ContainsKey(index))
                    {
                        data[index] = VariableTable[index];
                    }
                }
            }
            return data;
        }

        /// <summary>
        /// 全体共通の情報をインポート.
        /// </summary>
        public void ImportGlobal(Dictionary<int, string> data)
        {
            if (data != null)
            {
                int[] globalInfo = ConfigData.Instance.SystemSetting.globalStrVarNo;
                if (globalInfo != null)
                {
                    foreach (var item in data)
                    {
                        // Only numbers in the global list are taken; everything else in data is
                        // ignored.
                        if (!globalInfo.Contains(item.Key))
                            continue;

                        VariableTable[item.Key] = item.Value;
                    }
                }
            }
        }
    }
}
