/*
 * Keeps the player's script objects under a (name, index) key, creates them from type words, and
 * runs their shared life cycle. Scripts first create objects. They then set a column layout with
 * SetInitializeObjectHead and pass rows of values to SetInitializeParam, which converts each value
 * by its column kind and gives the same layout and values to each matched object. InitializeObject
 * runs after that. Each frame, Update steps every object and removes destroyed ones, and the
 * broadcast methods pass sleep, key block, config and language changes to every object. Text
 * parameters are evaluated through the shared VariableData expression engine.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using DalraDor.Value;
using DalraDor.Module.FeScript;

namespace DalraDor.Module.FeScript
{
    /// <summary>
    /// フェスクリプト管理クラス
    /// </summary>
    public class FeScriptObjectManager
    {
		//-------------------------------------呼び出し名-----------------------------
		private struct ObjectName
		{
			/// <summary>
			/// Key for objectList. It is a struct with no Equals override, so it compares by field
			/// value: two keys with the same name and index find the same entry. A plain name is
			/// stored with index 0.
			/// </summary>
			public string name;
			/// <summary>
			/// Zero-based index within the name's group. CreateObject with a count of 3 stores
			/// indexes 0, 1 and 2.
			/// </summary>
			public int dimantion;
		}

		//-------------------------------------インスタンス-----------------------------

		public FeScriptPlayer scriptPlayer { get; private set; }

		//-------------------------------------メンバ変数-----------------------------

		Dictionary<ObjectName, FeScriptObject> objectList;			//	フェスクリプトオブジェクト管理
        /// <summary>
        /// Filled only by the first CreateObject call for a name, so it records that call's count.
        /// GetDimention and GetObjects read it to tell whether a name exists.
        /// </summary>
        Dictionary<string, int> dimantionList;						//  オブジェクトの最大次元管理
		/// <summary>
		/// Maps script type words to object kinds. Some words differ from the enum names, such as
		/// "STRING8" for STRINGUTF8.
		/// </summary>
		Dictionary<string, FeScriptObject.ObjectType> objectTypeTable;	//	オブジェクトタイプ用テーブル
        /// <summary>
        /// Maps initialize header words to column kinds. SetInitializeObjectHead reads it to build
        /// objectInitializeHead.
        /// </summary>
        Dictionary<string, FeScriptObject.InitializeHead> objectInitializeParamTable;  // オブジェクト初期化ヘッダテーブル

        /// <summary>
        /// Column layout of the current initialize header, one entry per header word in order.
        /// GetInitializeObjectParam pairs value i with entry i, and the same list instance is
        /// passed to every object in SetInitializeParam.
        /// </summary>
        List<FeScriptObject.InitializeHead> objectInitializeHead;	// オブジェクトの初期化ヘッダテーブル
        /// <summary>
        /// Counter for new object IDs. It goes up once per empty slot that CreateObject tries to
        /// fill, even when no object is built for the type.
        /// </summary>
        int nextObjectID = 1;										// オブジェクトにつける今現在の最新のID

        // 一時オブジェクト名定義
        private const string tempObjectName = "$";

        /// <summary>
        /// Set by CreateObject when an entry is added or replaced. Update checks it after each
        /// object's update to decide whether to restart its pass.
        /// </summary>
        private bool updateObjectList;

		//-------------------------------------関数-----------------------------

		public FeScriptObjectManager(FeScriptPlayer player)
        {
			objectList = new Dictionary<ObjectName, FeScriptObject>();
            dimantionList = new Dictionary<string, int>();
            objectInitializeHead = new List<FeScriptObject.InitializeHead>();
            scriptPlayer = player;

            // The lookup tables are built here, before any CreateObject(string) or
            // SetInitializeObjectHead call reads them.
            MakeObjectTypeTable();
            MakeObjectParamTable();
        }

        ~FeScriptObjectManager()
        {
        }

        /// <summary>
        /// 指定した一次元のオブジェクトを作る
        /// </summary>
        /// <param name="typeName">生成したいオブジェクトのタイプ名</param>
        /// <param name="objName">生成したいオブジェクト名</param>
        /// <returns></returns>
        public bool CreateObject(string typeName, string objName = tempObjectName)
		{    
			// An unknown type word returns false before the name is parsed, so nothing is created
			// and no ID is used.
			if( objectTypeTable.ContainsKey(typeName) == false)
			{
				return false;
			}
			FeScriptObject.ObjectType objType = objectTypeTable[typeName];

            string name;
            int dim;
            // A name such as "bg[3]" splits into "bg" and an index expression. If that expression
            // evaluates to 3, three objects bg[0] to bg[2] are made. A name that gives no pieces
            // returns false.
            if(GetObjectName(objName, out name, out dim) == false) return false;
            // A plain name yields 0, which becomes a count of 1 so that one object is created at
            // index 0. An explicit "[0]" also ends up as a count of 1.
            if(dim == 0) dim = 1;
            return CreateObject(objType, name, dim);
        }

        /// <summary>
        /// 指定した多次元オブジェクトを作る
        /// </summary>
        /// <param name="objectType">生成したいオブジェクト種類</param>
        /// <param name="name">生成したいオブジェクト名</param>
        /// <param name="dimantion">生成したいオブジェクトの次元数</param>
        /// <returns></returns>
        public bool CreateObject(FeScriptObject.ObjectType objectType, string name, int dimantion)
        {
            // Existing non-null slots are kept as they are, so a second call with a larger count
            // only fills the new indexes. A count of 0 or less creates nothing but still records
            // the name below.
            for(int dim = 0; dim < dimantion; dim++)
            {
                ObjectName objName = new ObjectName();
                objName.name = name;
                objName.dimantion = dim;

                // オブジェクト生成
                if(objectList.ContainsKey(objName) == false ||
                    objectList[objName] == null)
                {
                    FeScriptObject createObj = null;
                    // VIEW builds a plain FeScriptObject, and the three UTF8 string kinds reuse
                    // the classes of their non-UTF8 counterparts. NUMIMG, which the type word
                    // table accepts, and any other kind without a case leave createObj null.
                    switch(objectType)
                    {
                        case FeScriptObject.ObjectType.BASE:
                            createObj = new FeScriptObject(this, nextObjectID);
                            break;
                        case FeScriptObject.ObjectType.CIMAGE:
                            createObj = new FeScriptObjectCImage(this, nextObjectID);
                            break;
                        case FeScriptObject.ObjectType.IMAGE:
                            createObj = new FeScriptObjectImage(this, nextObjectID);
                            break;
                        case FeScriptObject.ObjectType.CPLANE:
                            createObj = new FeScriptObjectCPlane(this, nextObjectID);
                            break;
                        case FeScriptObject.ObjectType.PLANE:
                            createObj = new FeScriptObjectPlane(this, nextObjectID);
                            break;
                        case FeScriptObject.ObjectType.VIEW:
                            createObj = new FeScriptObject(this, nextObjectID);
                            break;
                        case FeScriptObject.ObjectType.BUTTON:
                            createObj = new FeScriptObjectButton(this, nextObjectID);
                            break;
                        case FeScriptObject.ObjectType.DRAW:
                            createObj = new FeScriptObjectDraw(this, nextObjectID);
                            break;
                        case FeScriptObject.ObjectType.WIPE:
                            createObj = new FeScriptObjectWipe(this, nextObjectID);
                            break;
                        case FeScriptObject.ObjectType.SOUND:
                            createObj = new FeScriptObjectSound(this, nextObjectID);
                            break;
                        case FeScriptObject.ObjectType.SNDTABLE:
                            createObj = new FeScriptObjectSndTable(this, nextObjectID);
                            break;
                        case FeScriptObject.ObjectType.PANEL:
                            createObj = new FeScriptObjectPanel(this, nextObjectID);
                            break;
                        case FeScriptObject.ObjectType.SAVEPANEL:
                            createObj = new FeScriptObjectSavePanel(this, nextObjectID);
                            break;
                        case FeScriptObject.ObjectType.SCROLL: 
                            createObj = new FeScriptObjectScroll(this, nextObjectID);
                            break;
                        case FeScriptObject.ObjectType.SCROLL2: 
                            createObj = new FeScriptObjectScroll2(this, nextObjectID);
                            break;
                        case FeScriptObject.ObjectType.SLIDER: 
                            createObj = new FeScriptObjectSlider(this, nextObjectID);
                            break;
                        case FeScriptObject.ObjectType.BGTABLE: 
                            createObj = new FeScriptObjectBgTable(this, nextObjectID);
                            break;
                        case FeScriptObject.ObjectType.BGTABLE2: 
                            createObj = new FeScriptObjectBgTable2(this, nextObjectID);
                            break;
						case FeScriptObject.ObjectType.CHTABLE: 
							createObj = new FeScriptObjectChTable(this, nextObjectID);
							break;
						case FeScriptObject.ObjectType.CHTABLE2: 
							createObj = new FeScriptObjectChTable2(this, nextObjectID);
							break;
						case FeScriptObject.ObjectType.CHTABLE3: 
							createObj = new FeScriptObjectChTable3(this, nextObjectID);
							break;
						case FeScriptObject.ObjectType.STRING: 
							createObj = new FeScriptObjectString(this, nextObjectID);
							break;
						case FeScriptObject.ObjectType.DIFIMAGE: 
							createObj = new FeScriptObjectDifImage(this, nextObjectID);
							break;
						case FeScriptObject.ObjectType.RDRAW: 
							createObj = new FeScriptObjectRDraw(this, nextObjectID);
							break;
						case FeScriptObject.ObjectType.RWIPE: 
							createObj = new FeScriptObjectRWipe(this, nextObjectID);
							break;
                        case FeScriptObject.ObjectType.NVSTRING: 
                            createObj = new FeScriptObjectNvString(this, nextObjectID);
                            break;
                        case FeScriptObject.ObjectType.WBREAK: 
                            createObj = new FeScriptObjectWBreak(this, nextObjectID);
                            break;
                        case FeScriptObject.ObjectType.RWMOS: 
                            createObj = new FeScriptObjectRWMos(this, nextObjectID);
                            break;
                        case FeScriptObject.ObjectType.RFMOS: 
                            createObj = new FeScriptObjectRFMos(this, nextObjectID);
                            break;
                        case FeScriptObject.ObjectType.IMGWND: 
                            createObj = new FeScriptObjectImgWnd(this, nextObjectID);
                            break;
                        case FeScriptObject.ObjectType.LOGSTRING:
                            createObj = new FeScriptObjectLogString(this, nextObjectID);
                            break;
                        case FeScriptObject.ObjectType.STRTABLE:
                            createObj = new FeScriptObjectStrTable(this, nextObjectID);
                            break;
                        case FeScriptObject.ObjectType.PARTICLE:
                            createObj = new FeScriptObjectParticle(this, nextObjectID);
                            break;
                        case FeScriptObject.ObjectType.STRINGUTF8:
                            createObj = new FeScriptObjectString(this, nextObjectID);
                            break;
                        case FeScriptObject.ObjectType.LOGSTRINGUTF8:
                            createObj = new FeScriptObjectLogString(this, nextObjectID);
                            break;
                        case FeScriptObject.ObjectType.NVSTRINGUTF8:
                            createObj = new FeScriptObjectNvString(this, nextObjectID);
                            break;
                        case FeScriptObject.ObjectType.FILELIST:
                            createObj = new FeScriptObjectFileList(this, nextObjectID);
                            break;
                        case FeScriptObject.ObjectType.M2PLANE:
                            createObj = new FeScriptObjectM2Plane(this, nextObjectID);
                            break;
                        case FeScriptObject.ObjectType.EFKPLANE:
                            createObj = new FeScriptObjectEfkPlane(this, nextObjectID);
                            break;
                        case FeScriptObject.ObjectType.VIDEOPLANE:
                            createObj = new FeScriptObjectVideoPlane(this, nextObjectID);
                            break;
                        case FeScriptObject.ObjectType.VIEWPORT:
                            createObj = new FeScriptObjectViewport(this, nextObjectID);
                            break;
                        case FeScriptObject.ObjectType.TIPS:
                            createObj = new FeScriptObjectTips(this, nextObjectID);
                            break;
                        case FeScriptObject.ObjectType.LIST:
                            createObj = new FeScriptObjectList(this, nextObjectID);
                            break;

                        case FeScriptObject.ObjectType.ANMIMAGE:
                            createObj = new FeScriptObjectAnmImage(this, nextObjectID);
                            break;
                        case FeScriptObject.ObjectType.RENDERPLANE:
                            createObj = new FeScriptObjectRenderPlane(this, nextObjectID);
                            break;
                        case FeScriptObject.ObjectType._BGBUTTON_:
                            createObj = new FeScriptObjectBgButton(this, nextObjectID);
                            break;
                        case FeScriptObject.ObjectType.TEST:
                            createObj = new FeScriptObjectTest(this, nextObjectID);
                            break;
                    }
                    // When no object was built, no entry is added or changed, but the ID below is
                    // still consumed.
                    if(createObj != null)
                    {
                        // A key can already exist with a null value. It is overwritten here
                        // instead of being added again, because Dictionary.Add throws on an
                        // existing key.
                        if(objectList.ContainsKey(objName))
                        {
                            objectList[objName] = createObj;
                        }
                        else
                        {
                            objectList.Add(objName, createObj);
                        }
                        // The object gets its own name and index, matching the key it is stored
                        // under.
                        createObj.SetObjectName(name, dim);
                        // Tells a running Update loop that objectList changed, so it stops
                        // enumerating and starts a fresh pass.
                        updateObjectList = true;
                    }
                    nextObjectID++;
                }
			}

            // Only the first call for a name records a count. A later call with a different count
            // creates the extra objects but leaves this value unchanged.
            if(dimantionList.ContainsKey(name) == false)
            {
                dimantionList.Add(name, dimantion);
            }

            // Always returns true, including when a kind without a case built nothing.
            return true;
        }

        /// <summary>
        /// 指定したオブジェクトの多次元数を取得
        /// </summary>
        /// <param name="name">名前</param>
        /// <returns></returns>
        public int GetDimention(string name)
        {
            // Names that were never created, or that were cleared by DeleteAllObject, return 0.
            // GetObjects treats 0 as not found.
            if(dimantionList.ContainsKey(name) == false) return 0;
            return dimantionList[name];
        }

        /// <summary>
        /// 指定したオブジェクトを全て削除
        /// </summary>
        /// <param name="obj"></param>
        public void DeleteObject(FeScriptObject obj)
        {
            // 子オブジェクトが存在したら再帰で削除
            FeScriptObject child;
            // Children are deleted first, depth first. The loop keeps fetching child 0 of obj and
            // ends only when GetChildObject returns null.
            while((child = obj.GetChildObject(0)) != null)
            {
                DeleteObject(child);
            }
            // The object is disposed before its entry is looked up, so an object that is not in
            // objectList is still disposed.
            obj.Dispose();

            // The reverse lookup by value is a linear scan. Returning right after Remove stops the
            // foreach before it enumerates the changed Dictionary, which would throw.
            // dimantionList is not changed here.
            foreach(var item in objectList)
            {
                if(item.Value == obj)
                {
                    objectList.Remove(item.Key);
                    return;
                }
            }
        }

        /// <summary>
        /// 全てのオブジェクトを削除
        /// </summary>
        public void DeleteAllObject()
        {
            // Each round deletes the first remaining value together with its children, which
            // removes their entries too. The count therefore drops until objectList is empty.
            while(objectList.Count > 0)
            {
                DeleteObject(objectList.Values.First());
            }

            // dimantionList is reset only here, so after this a name can be created again with a
            // new count.
            objectList.Clear();
            dimantionList.Clear();
        }
        
        /// <summary>
        /// 名前を指定して一つのオブジェクトを取得
        /// </summary>
        /// <param name="name">オブジェクトの名前</param>
        /// <returns></returns>
        public FeScriptObject GetObject(string name = tempObjectName, int dimantion = 0)
        {
            // Returns null when no entry has this name and index. The defaults look up the
            // temporary "$" object at index 0.
            FeScriptObject ret = null;
            ObjectName objName = new ObjectName();
            objName.name = name;
            objName.dimantion = dimantion;

            objectList.TryGetValue(objName, out ret);
            return ret;
        }

        /// <summary>
        /// 名前を指定して複数のオブジェクトを取得
        /// </summary>
        /// <param name="name"> オブジェクトの名前</param>
        /// <returns></returns>
        public List<FeScriptObject> GetObjects(string name)
        {
            List<FeScriptObject> retList = null;

            // A null name returns a new list of every object, in dictionary order.
            if(name == null)
            {
                retList = new List<FeScriptObject>(objectList.Values);
                return retList;
            }
            // "btn[2]" splits into "btn" and "2", while a plain "btn" gives one piece.
            string[] opts = name.Split(spritObjectSeparator, StringSplitOptions.RemoveEmptyEntries);
            if (opts.Length >= 2)
            {
                // The index text is evaluated with -1 passed as the first argument. Only a result
                // of 0 or more is looked up, and a missing object leaves retList null.
                int dimantion = VariableData.Instance.GetParamInt(-1, opts[1]);
                if (dimantion >= 0)
                {
                    FeScriptObject obj = GetObject(opts[0], dimantion);
                    if (obj != null)
                    {
                        retList = new List<FeScriptObject>();
                        retList.Add(obj);
                    }
                }
            }
            else
            {
                // Without an index, every entry that shares the name is returned, whatever its
                // index. A name whose recorded count is below 1 returns null instead of an empty
                // list.
                if (GetDimention(opts[0]) > 0)
                {
                    retList = new List<FeScriptObject>();
                    foreach (var item in objectList)
                    {
                        if (item.Key.name == opts[0])
                        {
                            retList.Add(item.Value);
                        }
                    }
                }
            }

            // Callers get null, not an empty list, when nothing matched. SetInitializeParam checks
            // for this before converting values.
            return retList;
        }

        /// <summary>
        /// 指定したシーン上のオブジェクトに名前があるか取得
        /// </summary>
        /// <param name="obj">シーン上のオブジェクト</param>
        ///  <param name="name">オブジェクト名</param>
        /// <param name="dim">オブジェクト次元数</param>
        public bool GetObjectName(FeScriptObject obj, out string name, out int dim)
        {
            name = null;
            dim = -1;

            // The first entry whose value is the same reference wins. With no match the method
            // returns false, with name null and dim -1.
            foreach(var item in objectList)
            {
                if(item.Value == obj)
                {
                    name = item.Key.name;
                    dim = item.Key.dimantion;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Parses "name" or "name[expr]" without touching objectList, so it succeeds for names that
        /// do not exist yet. '[' and ']' are both separators and empty pieces are dropped, so
        /// "a[2]" gives name "a" and index expression "2". Any piece after the second is ignored.
        /// </summary>
        public bool GetObjectName(string param, out string name, out int dim)
        {
            name = null;
            dim = -1;

            // 名前指定方法'オブジェクト名[次元数]' で指定されてくる場合がある
            string[] opt = param.Split(spritObjectSeparator, StringSplitOptions.RemoveEmptyEntries);
            // Only text made of brackets alone, such as "" or "[]", yields no pieces and fails.
            if(opt.Length == 0) return false;
            name = opt[0];
            if (opt.Length >= 2)
            {
                // The index is evaluated as an expression by GetParamInt rather than parsed as a
                // plain number.
                dim = GetParamInt(opt[1]);
            }
            else
            {
                dim = 0;
            }

            return true;
        }
        /// <summary>
        /// 毎フレーム時の更新
        /// </summary>
        /// <param name="deltaTime">デルタ時間</param>
        public void Update(float deltaTime)
        {
            bool deleted = false;

            // All flags are cleared first, so each object present now is updated at most once in
            // this call, even when the pass below restarts.
            foreach (var item in objectList.Values)
                item.doneUpdate = false;

            bool loop = false;
            // When the change flag is set, the pass stops right after that object and starts over.
            // Objects already marked done are skipped, so a restart updates nothing twice. Leaving
            // the foreach before it moves on means a Dictionary changed by CreateObject is never
            // enumerated further, which would throw.
            while (loop == false)
            {
                loop = true;

                foreach (var item in objectList.Values)
                {
                    if (item.doneUpdate == false)
                    {
                        item.Update(deltaTime);
                        item.doneUpdate = true;
                        // Destroyed objects are only noted here. They stay in objectList until
                        // every pass has finished.
                        if (item.isDestroy) deleted = true;

                        // オブジェクトリストに変更があったならば、Update最初からもう一度回す
                        if (updateObjectList)
                        {
                            loop = false;
                            break;
                        }
                    }
                }
            }

            // destroyされたオブジェクトを削除
            if (deleted)
            {
                // Entries are collected first and removed in a second loop, because removing them
                // while enumerating objectList would throw. Each object is disposed before its
                // entry is removed.
                var removelist = new List<KeyValuePair<ObjectName, FeScriptObject>>();

                foreach(var item in objectList)
                {
                    if (item.Value.isDestroy)
                        removelist.Add(item);
                }

                foreach (var item in removelist)
                {
                    item.Value.Dispose();
                    objectList.Remove(item.Key);
                }
            }
        }

        /// <summary>
        /// フェスクリプトの初期化ヘッダ設定
        /// </summary>
        /// <param name="head">初期化ヘッダ</param>
        public void SetInitializeObjectHead(string[] head)
        {
            // The previous layout is discarded, so each header fully replaces the last one.
            objectInitializeHead.Clear();
            foreach(var param in head)
            {
                // さらに特殊なパラメータ判定
                if(param.IndexOf('.') >= 0)
                {
                    // Dotted words such as "ID.D" are split at every dot. Only the part before the
                    // first dot is looked up in the table.
                    var spParam = param.Split('.');
                    if(spParam.Length >= 2
                        && objectInitializeParamTable.ContainsKey(spParam[0]))
                    {
                        if(objectInitializeParamTable[spParam[0]] == FeScriptObject.InitializeHead.ID)
                        {
                            int no;
                            // For the ID keyword, the suffix selects a slot number. N, D, F and P
                            // map to 0 to 3, and any other suffix is evaluated as an expression.
                            switch(spParam[1])
                            {
                                case "N":
                                     no = 0;
                                    break;
                                case "D":
                                    no = 1;
                                    break;
                                case "F":
                                    no = 2;
                                    break;
                                case "P":
                                    no = 3;
                                    break;
                                default:
                                    no = GetParamInt(spParam[1]);
                                    break;
                            }

                            // The slot is stored as 65536 plus its number, so "ID.D" gives 65537.
                            // GetInitializeObjectParam reads any value of 65536 or more as an
                            // integer column.
                            objectInitializeHead.Add((FeScriptObject.InitializeHead)(65536 + no));
                            continue;
                        }
                        else
                        {
                            // A known keyword with a dot that is not ID becomes UNKOWN. It still
                            // takes its position, so later values stay aligned with their columns.
                            objectInitializeHead.Add(FeScriptObject.InitializeHead.UNKOWN);
                            continue;
                        }
                    }
                }
                // Plain words, and dotted words whose first part is not in the table, are looked
                // up whole. Any word not found becomes UNKOWN, so the column count still matches
                // the header.
                if(objectInitializeParamTable.ContainsKey(param))
                {
                    objectInitializeHead.Add(objectInitializeParamTable[param]);
                }
                else
                {
                    objectInitializeHead.Add(FeScriptObject.InitializeHead.UNKOWN);
                }
            }
        }

        /// <summary>
        /// 初期化パラメータ設定
        /// </summary>
        /// <param name="objname">オブジェクト名</param>
        /// <param name="param">パラメータ</param>
        public void SetInitializeParam(string objname, string[] param)
        {
            // Names resolve through GetObjects: "a" targets every a[n], "a[1]" targets just one,
            // and null targets every object. With no match, the values are not converted at all.
            List<FeScriptObject> objList = GetObjects(objname);

            if(objList != null)
            {
                // The values are converted once, and the same list is passed to every matched
                // object.
                List<FeScriptObject.InitializeParam> initParam = GetInitializeObjectParam(param);
                SetInitializeParam(objList, initParam);
            }
        }

        /// <summary>
        /// 初期化パラメータ設定
        /// </summary>
        /// <param name="objList">オブジェクトのリスト</param>
        /// <param name="param">初期化パラメータ</param>
        private void SetInitializeParam(List<FeScriptObject> objList, List<FeScriptObject.InitializeParam> param)
        {
            foreach(var item in objList)
            {
                // The same two list instances, the layout and the values, are passed to each
                // object in turn.
                item.SetInitializeParam(objectInitializeHead, param);
            }
        }

        /// <summary>
        /// オブジェクトの初期化実行
        /// </summary>
        public void InitializeObject()
        {
            // プレーンから処理する
            foreach (var item in objectList.Values)
            {
                // CPLANE objects are initialized in this first pass and all other objects in the
                // second. Every other object's Initialize therefore runs after all CPLANE objects
                // have run theirs.
                if (item is FeScriptObjectCPlane)
                {
                    item.Initialize();
                }
            }
            foreach (var item in objectList.Values)
            {
                if (item is FeScriptObjectCPlane == false)
                {
                    item.Initialize();
                }
            }
        }

        /// <summary>
        /// オブジェクトのモーションの実行
        /// </summary>
        public void PlayMotion(float deltaTime)
        {
            // Advances the motion of every object. This is called separately from Update.
            foreach (var item in objectList.Values)
                item.ExecMotion(deltaTime);
        }

        /// <summary>
        /// オブジェクトでモーションが実行中があるかどうか
        /// </summary>
        /// <returns></returns>
        public bool IsExecMotion()
        {
            // モーションチェック中でtrueがあったら終了
            foreach(var item in objectList.Values)
            {
                // Stops at the first object that is still running a motion. The result is false
                // only when none is, which includes an empty objectList.
                if (item.IsExecMotion())
                    return true;
            }
            return false;
        }

        /// <summary>
        /// オブジェクトのエフェクトの終了
        /// </summary>
        /// <param name="objList">オブジェクトのリスト</param>
        public void TerminateMotion(List<FeScriptObject> objList = null)
        {
            // A null list ends the motions of every managed object. Otherwise only the given
            // objects are ended, and they do not have to be in objectList.
            if (objList == null)
            {
                // 全てのエフェクトを終了
                foreach (var item in objectList.Values)
                {
                    item.TerminateMotion();
                }
            }
            else
            {
                foreach (var obj in objList)
                {
                    obj.TerminateMotion();
                }
            }
        }

        public bool GetFilenameAndID(string param, out string filename, out int id)
        {
            filename = null;
            id = 0;

            // A null param returns false, leaving filename null and id 0.
            if (param == null) return false;

            // Exactly one colon is expected, as in "se01:3". filename gets the left text, and id
            // gets the right side evaluated with 0 passed as the first argument. No colon, or more
            // than one, returns false.
            string[] opt = param.Split(':');
            if (opt.Length != 2) return false;

            filename = opt[0];
            id = VariableData.Instance.GetParamInt(0, opt[1]);
            return true;
        }

        /******************************************************
         * オブジェクトのタイプテーブル作成
         * パラメータのタイプテーブル作成
         *****************************************************/
        #region テーブル作成
        private void MakeObjectTypeTable()
        {
			// Built once per manager, so a repeat call does nothing. _BGBUTTON_ has no word here
			// and can only be created through the enum overload.
			if (objectTypeTable != null) return;
			objectTypeTable = new Dictionary<string, FeScriptObject.ObjectType>
			{
				{ "BASE", FeScriptObject.ObjectType.BASE },
				{ "CIMAGE", FeScriptObject.ObjectType.CIMAGE },
				{ "IMAGE", FeScriptObject.ObjectType.IMAGE },
				{ "CPLANE", FeScriptObject.ObjectType.CPLANE },
				{ "PLANE", FeScriptObject.ObjectType.PLANE },
				{ "VIEW", FeScriptObject.ObjectType.VIEW },
				{ "BUTTON", FeScriptObject.ObjectType.BUTTON },
				{ "DRAW", FeScriptObject.ObjectType.DRAW },
				{ "WIPE", FeScriptObject.ObjectType.WIPE },
				{ "SOUND", FeScriptObject.ObjectType.SOUND },
				{ "SNDTABLE", FeScriptObject.ObjectType.SNDTABLE },
				{ "PANEL", FeScriptObject.ObjectType.PANEL },
                { "SAVEPANEL", FeScriptObject.ObjectType.SAVEPANEL },
                { "SCROLL", FeScriptObject.ObjectType.SCROLL },
                { "SCROLL2", FeScriptObject.ObjectType.SCROLL2 },
                { "SLIDER", FeScriptObject.ObjectType.SLIDER },
				{ "BGTABLE", FeScriptObject.ObjectType.BGTABLE },
				{ "BGTABLE2", FeScriptObject.ObjectType.BGTABLE2 },
				{ "CHTABLE", FeScriptObject.ObjectType.CHTABLE },
				{ "CHTABLE2", FeScriptObject.ObjectType.CHTABLE2 },
				{ "CHTABLE3", FeScriptObject.ObjectType.CHTABLE3 },
				{ "STRING", FeScriptObject.ObjectType.STRING },
				{ "IMGWND", FeScriptObject.ObjectType.IMGWND },
				{ "PARTICLE", FeScriptObject.ObjectType.PARTICLE },
				{ "LOGSTRING", FeScriptObject.ObjectType.LOGSTRING },
				{ "DIFIMAGE", FeScriptObject.ObjectType.DIFIMAGE },
				{ "RDRAW", FeScriptObject.ObjectType.RDRAW },
				{ "RWIPE", FeScriptObject.ObjectType.RWIPE },
				{ "NUMIMG", FeScriptObject.ObjectType.NUMIMG },
				{ "NVSTRING", FeScriptObject.ObjectType.NVSTRING },
				{ "WBREAK", FeScriptObject.ObjectType.WBREAK },
				{ "RWMOS", FeScriptObject.ObjectType.RWMOS },
				{ "RFMOS", FeScriptObject.ObjectType.RFMOS },
				{ "M2PLANE", FeScriptObject.ObjectType.M2PLANE },
                { "STRTABLE", FeScriptObject.ObjectType.STRTABLE },
                { "FILELIST", FeScriptObject.ObjectType.FILELIST },
                { "EFKPLANE", FeScriptObject.ObjectType.EFKPLANE },
                { "VIDEOPLANE", FeScriptObject.ObjectType.VIDEOPLANE},
                { "STRING8", FeScriptObject.ObjectType.STRINGUTF8},
                { "LOGSTRING8", FeScriptObject.ObjectType.LOGSTRINGUTF8},
                { "NVSTRING8", FeScriptObject.ObjectType.NVSTRINGUTF8},
                { "VIEWPORT", FeScriptObject.ObjectType.VIEWPORT},
                { "TIPS", FeScriptObject.ObjectType.TIPS},
                { "LIST", FeScriptObject.ObjectType.LIST},

                { "ANMIMAGE", FeScriptObject.ObjectType.ANMIMAGE},
                { "RENDERPLANE", FeScriptObject.ObjectType.RENDERPLANE},

                { "TEST", FeScriptObject.ObjectType.TEST },
			};
		}

		void MakeObjectParamTable()
		{
            // Built once per manager, so a repeat call does nothing.
            if (objectInitializeParamTable != null) return;

            // Some header words differ from the enum names, such as POS for POSISION and PL for
            // PLANE. ID is the only word that SetInitializeObjectHead also accepts with a dotted
            // suffix.
            objectInitializeParamTable = new Dictionary<string, FeScriptObject.InitializeHead>()
			{
				{ "FILE", FeScriptObject.InitializeHead.FILE },
				{ "POS", FeScriptObject.InitializeHead.POSISION },
				{ "PL", FeScriptObject.InitializeHead.PLANE },
				{ "BLEND", FeScriptObject.InitializeHead.BLEND },
				{ "PARENT", FeScriptObject.InitializeHead.PARENT },
				{ "BASE", FeScriptObject.InitializeHead.BASE },
				{ "SIZE", FeScriptObject.InitializeHead.SIZE },
				{ "VRAM", FeScriptObject.InitializeHead.VRAM },
				{ "IDN", FeScriptObject.InitializeHead.IDN },
				{ "PRI", FeScriptObject.InitializeHead.PRI },
				{ "DISP", FeScriptObject.InitializeHead.DISP },
				{ "ENABLE", FeScriptObject.InitializeHead.ENABLE },
				{ "DEF", FeScriptObject.InitializeHead.DEF },
				{ "COLOR", FeScriptObject.InitializeHead.COLOR },
				{ "STYPE", FeScriptObject.InitializeHead.STYPE },
				{ "CHANNEL", FeScriptObject.InitializeHead.CHANNEL },
				{ "KEY_U", FeScriptObject.InitializeHead.KEY_U },
				{ "KEY_D", FeScriptObject.InitializeHead.KEY_D },
				{ "KEY_L", FeScriptObject.InitializeHead.KEY_L },
				{ "KEY_R", FeScriptObject.InitializeHead.KEY_R },
				{ "POS2", FeScriptObject.InitializeHead.POS2 },
				{ "SIZE2", FeScriptObject.InitializeHead.SIZE2 },
				{ "PRI_P", FeScriptObject.InitializeHead.PRI_P },
				{ "TYPE", FeScriptObject.InitializeHead.TYPE },
				{ "KEYBLOCK", FeScriptObject.InitializeHead.KEYBLOCK },
				{ "TABLE", FeScriptObject.InitializeHead.TABLE },
				{ "SGROUP", FeScriptObject.InitializeHead.SGROUP },
                { "SYSKEY", FeScriptObject.InitializeHead.SYSKEY },
				{ "MASK", FeScriptObject.InitializeHead.MASK },
				{ "COUNT", FeScriptObject.InitializeHead.COUNT },
				{ "BTYPE", FeScriptObject.InitializeHead.BTYPE },
				{ "DIV", FeScriptObject.InitializeHead.DIV },
				{ "EXPOS", FeScriptObject.InitializeHead.EXPOS },
                { "DIRECTPATH", FeScriptObject.InitializeHead.DIRECTPATH },
                { "VIEWPORT", FeScriptObject.InitializeHead.VIEWPORT},
                { "ACTIVEAREA", FeScriptObject.InitializeHead.ACTIVEAREA},
                { "ID", FeScriptObject.InitializeHead.ID},
                { "GROUP", FeScriptObject.InitializeHead.GROUP},
                { "LINEFEED", FeScriptObject.InitializeHead.LINEFEED},
                { "SCROLLSPEED", FeScriptObject.InitializeHead.SCROLLSPEED},

                { "DIR", FeScriptObject.InitializeHead.DIR},
                { "ANM", FeScriptObject.InitializeHead.ANM},
                { "NEAR", FeScriptObject.InitializeHead.NEAR},
            };
        }
        #endregion

        /// <summary>
        /// 初期化パラメータのリストを取得(フェスクリプト用)
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        private List<FeScriptObject.InitializeParam> GetInitializeObjectParam(string[] param)
        {
            // Builds one InitializeParam per header column and stops at whichever of the values or
            // the header is shorter. Extra values are dropped, and trailing columns without a
            // value get no entry.
            List<FeScriptObject.InitializeParam> retParam = new List<FeScriptObject.InitializeParam>();
            // String columns are passed through this variable table's Convert before they are
            // stored.
            var strVariable = GlobalData.Instance.stringVariable;

            for (int i = 0; (i < param.Length && i < objectInitializeHead.Count); ++i)
            {
                var initParam = new FeScriptObject.InitializeParam();
                // ID slot columns, with a value of 65536 or more as set by
                // SetInitializeObjectHead, always take an integer.
                if((int)objectInitializeHead[i] >= 65536)
                {
                    initParam.paramInt = GetParamInt(param[i]);
                    retParam.Add(initParam);
                    continue;
                }

                // Each column kind fills one field of the InitializeParam. UNKOWN and kinds
                // without a case still add an empty entry, so entry i always lines up with header
                // column i.
                switch(objectInitializeHead[i])
                {
                    // String columns store the text after strVariable.Convert.
                    case FeScriptObject.InitializeHead.FILE:
                    case FeScriptObject.InitializeHead.DEF:
                    case FeScriptObject.InitializeHead.STYPE:
                    case FeScriptObject.InitializeHead.KEY_U:
                    case FeScriptObject.InitializeHead.KEY_D:
                    case FeScriptObject.InitializeHead.KEY_L:
                    case FeScriptObject.InitializeHead.KEY_R:
                    case FeScriptObject.InitializeHead.POS2:
                    case FeScriptObject.InitializeHead.SIZE2:
                    case FeScriptObject.InitializeHead.TYPE:
                    case FeScriptObject.InitializeHead.TABLE:
                    case FeScriptObject.InitializeHead.SGROUP:
                    case FeScriptObject.InitializeHead.SYSKEY:
                    case FeScriptObject.InitializeHead.GROUP:
                    case FeScriptObject.InitializeHead.ANM:
                         // 文字列
                        initParam.paramString = strVariable.Convert(param[i]);
                        break;

                    // Vector columns take up to two comma-separated values, so "10,20" becomes
                    // (10, 20) through GetParamVector2.
                    case FeScriptObject.InitializeHead.POSISION:
                    case FeScriptObject.InitializeHead.BASE:
                    case FeScriptObject.InitializeHead.SIZE:
                    case FeScriptObject.InitializeHead.VRAM:
                        // ベクター型
                        initParam.paramVector2 = GetParamVector2(param[i]);
                        break;

                    // The named object is looked up while the values are converted, so a PLANE or
                    // PARENT target must already be created before this call. An unknown or
                    // unparsable name stores null.
                    case FeScriptObject.InitializeHead.PLANE:
                    case FeScriptObject.InitializeHead.PARENT:
                        // オブジェクト
                        FeScriptObject paramObj = null;
                        string name;
                        int dim;

                        if (GetObjectName(param[i], out name, out dim) == true)
                        {
                            paramObj = GetObject(name, dim);
                        }
                        initParam.paramObject = paramObj;
                        break;

                    // Integer columns are evaluated as expressions through GetParamInt.
                    case FeScriptObject.InitializeHead.BLEND:
                    case FeScriptObject.InitializeHead.IDN:
                    case FeScriptObject.InitializeHead.PRI:
                    case FeScriptObject.InitializeHead.CHANNEL:
                    case FeScriptObject.InitializeHead.PRI_P:
                    case FeScriptObject.InitializeHead.MASK:
                    case FeScriptObject.InitializeHead.COUNT:
                    case FeScriptObject.InitializeHead.BTYPE:
                    case FeScriptObject.InitializeHead.DIV:
                    case FeScriptObject.InitializeHead.SCROLLSPEED:
                    case FeScriptObject.InitializeHead.DIR:
                    case FeScriptObject.InitializeHead.NEAR:
                        // 整数
                        initParam.paramInt = GetParamInt(param[i]);
                        break;

                    // Flags use GetParamBool, which parses the text as a plain integer instead of
                    // evaluating it.
                    case FeScriptObject.InitializeHead.DISP:
                    case FeScriptObject.InitializeHead.ENABLE:
                    case FeScriptObject.InitializeHead.LINEFEED:
                        // 真偽値
                        initParam.paramBool = GetParamBool(param[i]);
                        break;

                    case FeScriptObject.InitializeHead.COLOR:
                        // カラー
                        initParam.paramColor = GetParamColor(param[i]);
                        break;

                    // KEYBLOCK takes up to three comma-separated integers, such as "1,2,0".
                    // Missing parts stay 0.
                    case FeScriptObject.InitializeHead.KEYBLOCK:
                        initParam.paramInt3 = GetParamInt3(param[i]);
                        break;

                    // VIEWPORT and ACTIVEAREA are stored as text, the same way as the string
                    // columns above.
                    case FeScriptObject.InitializeHead.VIEWPORT:
                    case FeScriptObject.InitializeHead.ACTIVEAREA:
                        initParam.paramString = strVariable.Convert(param[i]);
                        break;
                }

                retParam.Add(initParam);
            }

            return retParam;
        }

        /// <summary>
        /// パラメータのベクター2型を取得
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        private Vector2 GetParamVector2(string param)
        {
            // Pieces after the second are ignored, and a missing y stays 0.
            var splitParam = param.Split(',');
            Vector2 retVector2 = new Vector2(0, 0);
            if (splitParam.Length >= 1)
            {
                retVector2.x = GetParamFloat(splitParam[0]);
            }
            if (splitParam.Length >= 2)
            {
                retVector2.y = GetParamFloat(splitParam[1]);
            }
            return retVector2;
        }

        /// <summary>
        /// パラメータの実数を取得
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        private float GetParamFloat(string param)
        {
            VariableData value = VariableData.Instance;
            string err;
            // The text is evaluated by the shared VariableData engine and the error text is not
            // read. The result is read as an int, so the float returned has no fractional part.
            value.CalcExpression(param, out err);
            int retInt;
            value.ResultValue.GetInt(out retInt);

            return retInt;
        }

        /// <summary>
        /// パラメータの整数を取得
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        private Vector3Int GetParamInt3(string param)
        {
            // "1,2,3" gives (1, 2, 3). Pieces after the third are ignored, and missing ones stay
            // 0.
            var splitParam = param.Split(',');
            Vector3Int retVector3 = new Vector3Int(0, 0, 0);
            if (splitParam.Length >= 1)
            {
                retVector3.x = GetParamInt(splitParam[0]);
            }
            if (splitParam.Length >= 2)
            {
                retVector3.y = GetParamInt(splitParam[1]);
            }
            if (splitParam.Length >= 3)
            {
                retVector3.z = GetParamInt(splitParam[2]);
            }

            return retVector3;
        }

        /// <summary>
        /// パラメータの整数を取得
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        private int GetParamInt(string param)
        {
            VariableData value = VariableData.Instance;
            string err;
            // The value is read from ResultValue of the shared VariableData instance right after
            // CalcExpression. err is not checked here.
            value.CalcExpression(param, out err);
            int retInt;
            value.ResultValue.GetInt(out retInt);

            return retInt;
        }


        /// <summary>
        /// パラメータの真偽値を取得
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        private bool GetParamBool(string param)
        {
            int retInt = 0;
            // "1" or "2" give true. "0", text that is not an integer such as "true", and null give
            // false, because TryParse leaves 0 when it fails.
            int.TryParse(param, out retInt);
            return retInt != 0;
        }

        /// <summary>
        /// パラメータのカラーを取得
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        private Color32 GetParamColor(string param)
        {
            Color32 ret = new Color32(0, 0, 0, 0);
            VariableData value = VariableData.Instance;
            string err;
            value.CalcExpression(param, out err);
            int valueInt;
            value.ResultValue.GetInt(out valueInt);

            // The int's bits are reused as an unsigned value, so 0x7F102030 gives r 0x30, g 0x20,
            // b 0x10 and a 0x7F. Colors with an alpha of 0x80 or more come from negative ints: in
            // an unchecked context, -1 gives white with full alpha.
            uint maskColor = (uint)valueInt;
            // カラーはRBGA形式
            ret.r = (byte)(maskColor & 0xFF);               // r は下位8bit
            ret.g = (byte)((maskColor & 0xFF00) >> 8);      // gは次の8bit
            ret.b = (byte)((maskColor & 0xFF0000) >> 16);   // bは次の8bit

            ret.a = (byte)((maskColor & 0xFF000000) >> 24); // aは上位8bit

            return ret;
        }

        /// <summary>
        /// フェスクリプトのID番号解析
        /// </summary>
        /// <param name="id">解析名</param>
        /// <param name="min">最小</param>
        /// <param name="max">最大</param>
        /// <returns></returns>
        public bool GetIDArea(string id, out int min, out int max)
		{
			string param;
            string err;
            // A single value such as "5" sets both min and max to that value. The range form
            // "[2-7]" reads the text after '[' up to '-' as min, and the text after '-' up to ']'
            // as max. Each piece is evaluated as an expression, and a NUL character also ends a
            // piece.
            if (id[0] != '[')
			{
                VariableData.Instance.CalcExpression(id, out err);
                VariableData.Instance.ResultValue.GetInt(out min);
				max = min;
			}
			else
			{
				param = "";
                int i;
                for (i = 1; i < id.Length && id[i] != 0 && id[i] != '-'; i++)
				{
                    param += id[i];
				}
                VariableData.Instance.CalcExpression(param, out err);
                VariableData.Instance.ResultValue.GetInt(out min);
				// Without a '-', the range collapses to a single value with max equal to min.
				if (i < id.Length && id[i] == '-')
				{
					param = "";
					i++;
					for (; i < id.Length && id[i] != 0 && id[i] != ']'; i++)
					{
                        param += id[i];
					}
                    VariableData.Instance.CalcExpression(param, out err);
                    VariableData.Instance.ResultValue.GetInt(out max);
				}
				else
				{
					max = min;
				}
			}
			// Always returns true. Evaluation errors are not reported to the caller.
			return true;

		}

		/// <summary>
		/// キーブロック保持したボタンオブジェクトを検索
		/// </summary>
		/// <param name="block"></param>
		/// <param name="bx"></param>
		/// <param name="by"></param>
		/// <returns></returns>
		public FeScriptObject SearchKeyBlockObject(int block, int bx, int by)
		{
			// Only buttons are checked. The first one whose block and both coordinates match is
			// returned, in dictionary order, or null if none matches.
			foreach(var item in objectList.Values)
			{
				FeScriptObjectButton obj = item as FeScriptObjectButton;
				if (obj == null) continue;

				int blockId, x, y;
				obj.GetKeyBlock(out blockId, out x, out y);
				if(block == blockId && bx == x && by == y) 
				{
					return obj;
				}
			}
			return null;
		}

		/// <summary>
		/// スリープ設定
		/// </summary>
		public void Sleep()
        {
            // Every managed object gets the sleep call. Resume below undoes it the same way.
            foreach(var item in objectList.Values)
            {
                item.Sleep();
            }
        }

		/// <summary>
		/// スリープ解除
		/// </summary>
		public void Resume()
		{
            foreach (var item in objectList.Values)
            {
                item.Resume();
            }
        }

        /// <summary>
        /// キーブロックを変更
        /// </summary>
        /// <param name="blockno">キーブロック番号</param>
        public void ChangeKeyBlock(int blockno, int x, int y)
        {
            // Every object gets the call, not only buttons, along with the new block number and
            // position.
            foreach(var item in objectList.Values)
            {
                item.ChangeKeyBlock(blockno, x, y);
            }
        }

        /// <summary>
        /// システム初期化処理
        /// </summary>
        public void UpdateConfig()
        {
			// Passes a system config change on to every managed object.
			foreach(var item in objectList.Values)
			{
				item.UpdateConfig();
			}

		}

		/// <summary>
		/// サウンド系システム初期化処理
		/// </summary>
		public void UpdateSoundConfig()
		{
			// Passes a sound config change on to every managed object.
			foreach (var item in objectList.Values)
			{
				item.UpdateSoundConfig();
			}

		}

		/// <summary>
		/// 言語システムの更新処理
		/// </summary>
		public void ChangeLanguage()
		{
			// Passes a language change on to every managed object.
			foreach (var item in objectList.Values)
			{
				item.ChangeLanguage();
			}
		}
		/// <summary>
		/// Split characters for names with an index. Because empty pieces are dropped, "a[1]"
		/// splits into "a" and "1".
		/// </summary>
		static char[] spritObjectSeparator = new char[] { '[', ']' };       // オブジェクト指定文字
    }
}
