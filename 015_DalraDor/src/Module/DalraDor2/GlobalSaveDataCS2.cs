/*
 * Holds the global save record serialized with protobuf-net and fills it from live game state.
 * SetSaveInfo reads the game information from config, the integer variables, the global read
 * flags, viewed images, int map, dictionary and string table, and the quick and auto save indices,
 * then copies or exports each into a field.
 */
using System.Collections.Generic;
using DalraDor.Config;
using DalraDor.Value;
using DalraDor.Utility;
using ProtoBuf;

namespace DalraDor.Module.DalraDor2
{
    /// <summary>
    /// The ProtoMember numbers identify fields in stored data, so existing numbers must not be
    /// changed or reused.
    /// </summary>
    [ProtoContract]
    public class GlobalSaveDataCS2
    {
        [ProtoMember(1)]
        public string SaveDataID;		//セーブデータ

        [ProtoMember(2)]
        public int SaveDataVersion;		//セーブデータバージョン

        [ProtoMember(3)]
        public List<int> variableData;	//可変数変数//最終状態

        [ProtoMember(4)]
        public Dictionary<string, int> alreadyReadInformation;	//既読フラグ

        [ProtoMember(5)]
        public int currentQuickSaveNo;	//最終クイックセーブ場所

        [ProtoMember(6)]
        public int currentAutoSaveNo;	//最終オートセーブ場所

        [ProtoMember(7)]
        public List<string> alreadyViewedImageList;	//鑑賞モード用一覧

        [ProtoMember(8)]
        public Dictionary<int, int> intMap;	//intマップ変数//最終状態

        [ProtoMember(9)]
        public string dictionary;//文字&数値対応テーブル//最終状態

        [ProtoMember(10)]
        public Dictionary<int, string> globalStringTable;//文字変数//最終状態

        [ProtoMember(11)]
        public int currentFavoriteVoiceSaveNo;	//最終お気に入りセーブ場所

        //最終セーブをまとめて返す処理
        public void SetSaveInfo()
        {
            GameInformation gameInformation = SingletonClass<ConfigData>.Instance.GameInformation;
            // Example: Brand "A", Title "B" and Package "C" give the ID "A-B-C".
            SaveDataID = gameInformation.Brand + "-" + gameInformation.Title + "-" + gameInformation.Package;
            SaveDataVersion = gameInformation.SaveVersion;

            Variable<int> variable;
            // The parent variable set is used when present; otherwise the direct one is used.
            if (SingletonClass<VariableData>.Instance.Data.IntVariable.ParentVariable != null)
                variable = SingletonClass<VariableData>.Instance.Data.IntVariable.ParentVariable;
            else
                variable = SingletonClass<VariableData>.Instance.Data.IntVariable;

            variableData = new List<int>();
            // Only indices from 512 upward are stored, so with 512 or fewer variables the list is
            // empty; variable 520 lands at list position 8.
            for (var i = 512; i < variable.Count; i++)
            {
                variableData.Add(variable[i]);
            }
            alreadyReadInformation = SingletonClass<GlobalData>.Instance.alreadyReadInformation.Export();
            currentQuickSaveNo = ModuleDalraDor2.DalraDor2.saveInformation.currentQuickIndex;
            currentAutoSaveNo = ModuleDalraDor2.DalraDor2.saveInformation.currentAutoIndex;
            alreadyViewedImageList = SingletonClass<GlobalData>.Instance.alreadyViewedImageList.Export();
            // Copied into a new dictionary so later changes to the global map do not alter the
            // saved one.
            intMap = new Dictionary<int, int>(SingletonClass<GlobalData>.Instance.intMap.Collection);
            // dictionary ends up as an empty string, not null, when there is no table or its
            // export returns null.
            if (SingletonClass<GlobalData>.Instance.dictionary != null)
            {
                dictionary = SingletonClass<GlobalData>.Instance.dictionary.Export();
                if (dictionary == null)
                    dictionary = "";
            }
            else
            {
                dictionary = "";
            }
            globalStringTable = SingletonClass<GlobalData>.Instance.stringVariable.ExportGlobal();
        }
    }
}
