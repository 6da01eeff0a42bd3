using System;
using System.Collections.Generic;
using System.IO;
using ProtoBuf;

namespace DalraDor.Module.DalraDor2
{
    /// <summary>
    /// DalraDor2のセーブを管理するクラス
    /// </summary>
    public class SaveManagerCS2
    {
        /// <summary>
        /// タイムスタンプでソートするためのノード
        /// </summary>
        private class TimeStumpSortNode
        {
            /// <summary>
            /// Slot number the timestamp belongs to; it is what the sort results hand back.
            /// </summary>
            public int no;
            public DateTime time;

            public TimeStumpSortNode(int no, DateTime time)
            {
                this.no = no;
                this.time = time;
            }
        }

        public SaveDataCS2 SaveData;                            // セーブデータ
        public PreviewSaveDataCS2 PreviewSaveData;              // プレビューセーブデータ
        public string SaveFolderPath = "";              // セーブデータのパス

        public SaveManagerCS2()
        {
            this.Initialize();
        }

        /// <summary>
        /// 初期化
        /// </summary>
        private void Initialize()
        {
            // Save objects are registered under two groups: the game group is written into every
            // save slot, while the step group is captured at each label change and stored inside
            // the scene model.
            var maneger = SingletonClass<File.SaveLoadManager>.Instance;

            // VM
            var scene = this.GetSceneScriptModel();
            // The scene model goes in the game group, so its serialized state carries the step
            // buffer that Load later restores.
            maneger.AddSaveObject(File.SaveLoadManager.strSaveTypeGame, "scene", scene);
            maneger.AddSaveObject(File.SaveLoadManager.strSaveTypeStep, "graphic", KeyManager<GraphicManager, CsGraphic>.Instance);
            maneger.AddSaveObject(File.SaveLoadManager.strSaveTypeStep, "plane", KeyManager<PlaneManager, CsPlaneBase>.Instance);
            maneger.AddSaveObject(File.SaveLoadManager.strSaveTypeStep, "camera", KeyManager<RelativeStatusManager, RelativeStatus>.Instance);
            maneger.AddSaveObject(File.SaveLoadManager.strSaveTypeStep, "camera3d", KeyManager<CameraManager, CsCamera>.Instance);
            maneger.AddSaveObject(File.SaveLoadManager.strSaveTypeStep, "sound", KeyManager<Sound.SoundManager, Sound.CsSound>.Instance);
            maneger.AddSaveObject(File.SaveLoadManager.strSaveTypeStep, "effectplane", KeyManager<EplPlaneManager, CsEplPlane>.Instance);
        }

        /// <summary>
        /// セーブファイルのパスを作成する
        /// </summary>
        /// <param name="no">番号</param>
        private string GetSaveFilePath(int no)
        {
            // Slot numbers are zero-padded to four digits, so slot 7 becomes "savedata0007.dat"
            // under SaveFolderPath; SaveFolderPath must end with its own separator because nothing
            // is inserted between.
            return string.Format("{0}savedata{1:D4}.dat", this.SaveFolderPath, no);
        }

        /// <summary>
        /// プレビューセーブファイルのパスを作成する
        /// </summary>
        /// <param name="no">番号</param>
        private string GetPreviewSaveFilePath(int no)
        {
            return string.Format("{0}previewdata{1:D4}.dat", this.SaveFolderPath, no);
        }

        /// <summary>
        /// 共通セーブファイルのパスを作成
        /// </summary>
        private string GetGlobalSaveFilePath()
        {
            return this.SaveFolderPath + "savedatageneral.dat";
        }

        /// <summary>
        /// よきボイスのパスを作成
        /// </summary>
        private string GetFavoriteVoiceFilePath(int no)
        {
            return string.Format("{0}favoritevoice{1:D4}.dat", this.SaveFolderPath, no);
        }

        /// <summary>
        /// セーブファイルを検査する
        /// </summary>
        /// <param name="no">番号</param>
        /// <returns>有無</returns>
        public bool IsExistSaveFile(int no)
        {
            var path = this.GetSaveFilePath(no);
            // The existence check opens the IO handle by the slot's save-data name, not by the
            // file path.
            using (var io = global::DalraDor.Save.SaveIO.Create(global::DalraDor.Save.SaveIO.GetSaveDataName(no), global::DalraDor.Save.SaveIO.AccessMode.Read))
            {
                if (io.IsExist(path))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// プレビューセーブファイルを検査する
        /// </summary>
        /// <param name="no">番号</param>
        /// <returns>有無</returns>
        public bool IsExistPreviewSaveFile(int no)
        {
            var path = this.GetPreviewSaveFilePath(no);
            using (var io = global::DalraDor.Save.SaveIO.Create(global::DalraDor.Save.SaveIO.GetSaveDataName(no), global::DalraDor.Save.SaveIO.AccessMode.Read))
            {
                if (io.IsExist(path))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 壊れているセーブファイルを検査する
        /// </summary>
        /// <param name="no">番号</param>
        /// <returns>有無</returns>
        public bool IsBrokenSaveFile(int no)
        {
            // Brokenness is reported by the IO handle for the slot as a whole, independent of
            // which file inside it is asked about.
            using (var io = global::DalraDor.Save.SaveIO.Create(global::DalraDor.Save.SaveIO.GetSaveDataName(no), global::DalraDor.Save.SaveIO.AccessMode.Read))
            {
                if (io.IsBroken())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// タイムスタンプを取得する
        /// </summary>
        /// <param name="no">番号</param>
        /// <returns>タイムスタンプ</returns>
        public DateTime GetTime(int no)
        {
            return SingletonClass<global::DalraDor.Save.SaveTime>.Instance.GetTime(no);
        }

        /// <summary>
        /// 最新のファイル
        /// </summary>
        public int GetNewestSaveFileNo(int from, int to)
        {
            // Only slots that exist are ranked; empty slots are skipped, and an empty range or one
            // with no saves yields -1.
            var list = new List<TimeStumpSortNode>();

            for (int i = from; i <= to; i++)
            {
                if (this.IsExistSaveFile(i))
                {
                    list.Add(new TimeStumpSortNode(i, this.GetTime(i)));
                }
            }

            if (list.Count == 0)
            {
                return -1;
            }

            // Comparing b to a sorts newest first, so index 0 is the latest timestamp; the sort is
            // not stable, so equal times give no fixed order.
            list.Sort(delegate (TimeStumpSortNode a, TimeStumpSortNode b)
            {
                return (b.time.CompareTo(a.time));
            });

            return list[0].no;
        }

        /// <summary>
        /// セーブファイルを削除する
        /// </summary>
        /// <param name="no">番号</param>
        /// <returns>true : 成功</returns>
        public bool DeleteSaveFile(int no)
        {
            // The cache entry is dropped first so no stale preview is shown even if a file
            // deletion fails.
            SingletonClass<SaveCache>.Instance.Erase(no);
            var result = false;

            SingletonClass<global::DalraDor.Save.SaveTime>.Instance.Delete(no);

            var path = this.GetSaveFilePath(no);
            using (var io = global::DalraDor.Save.SaveIO.Create(global::DalraDor.Save.SaveIO.GetSaveDataName(no), global::DalraDor.Save.SaveIO.AccessMode.Write))
            {
                // The result is OR-ed, so true means at least one of the two files was deleted,
                // not both.
                result |= io.Delete(path);
            }

            path = this.GetPreviewSaveFilePath(no);
            using (var io = global::DalraDor.Save.SaveIO.Create(global::DalraDor.Save.SaveIO.GetPreviewDataName(no), global::DalraDor.Save.SaveIO.AccessMode.Write))
            {
                result |= io.Delete(path);
            }

            return result;
        }

        /// <summary>
        /// まるごと移動する
        /// </summary>
        /// <param name="from">コピー元</param>
        /// <param name="to">コピー先</param>
        /// <returns>bool</returns>
        public bool MoveSaveFile(int from, int to)
        {
            // Both slots may change, so both cached previews are discarded.
            SingletonClass<SaveCache>.Instance.Erase(from);
            SingletonClass<SaveCache>.Instance.Erase(to);

            if (this.IsExistSaveFile(from))
            {
                var flag = false;

                var temp = this.SaveFolderPath + "__exchangetmp__.dat";
                var pretemp = this.SaveFolderPath + "__exchangepretmp__.dat";

                var src = this.GetSaveFilePath(from);
                var dst = this.GetSaveFilePath(to);
                var srcpre = this.GetPreviewSaveFilePath(from);
                var dstpre = this.GetPreviewSaveFilePath(to);

                // When the target is occupied this becomes a swap: target files are parked under
                // fixed temp names, the source moves in, and the parked files take the source's
                // old names.
                if (this.IsExistSaveFile(to))
                {
                    // The temp names are shared by all slots, so two moves must not run at once;
                    // System.IO.File.Move throws if a temp file is left over from an interrupted
                    // move.
                    System.IO.File.Move(dst, temp);
                    System.IO.File.Move(dstpre, pretemp);
                    flag = true;
                }

                // Both the save and its preview are assumed to exist; a missing preview makes
                // File.Move throw after the main file has already moved.
                System.IO.File.Move(src, dst);
                System.IO.File.Move(srcpre, dstpre);

                if (flag)
                {
                    System.IO.File.Move(temp, src);
                    System.IO.File.Move(pretemp, srcpre);
                }

                // Timestamps are exchanged in both the swap and the plain move, keeping the time
                // table matched to the files.
                SingletonClass<global::DalraDor.Save.SaveTime>.Instance.Exchange(from, to);

                return true;
            }

            return false;
        }

        /// <summary>
        /// セーブファイルをコピーする
        /// </summary>
        /// <param name="from">コピー元</param>
        /// <param name="to">コピー先</param>
        /// <returns>bool</returns>
        public bool CopySaveFile(int from, int to)
        {
            SingletonClass<SaveCache>.Instance.Erase(to);

            if (this.IsExistSaveFile(from))
            {
                var src = this.GetSaveFilePath(from);
                var dst = this.GetSaveFilePath(to);
                var srcpre = this.GetPreviewSaveFilePath(from);
                var dstpre = this.GetPreviewSaveFilePath(to);

                // Overwrite is allowed, so an existing target slot is replaced without a prompt.
                System.IO.File.Copy(src, dst, true);
                System.IO.File.Copy(srcpre, dstpre, true);

                SingletonClass<global::DalraDor.Save.SaveTime>.Instance.Copy(from, to);
                return true;
            }

            return false;
        }

        /// <summary>
        /// タイムスタンプ順でソートした結果を取得する(新しい順)
        /// </summary>
        /// <param name="min">最小</param>
        /// <param name="max">最大</param>
        /// <returns>ソート済みの配列</returns>
        public int[] SortTimeStump(int min, int max)
        {
            // A reversed range returns null rather than an empty array, so callers must check for
            // null.
            if (min > max)
            {
                return null;
            }

            // Every slot in the range appears in the result, including empty ones; for min 3 and
            // max 5 the array has 3 entries.
            var count = max - min + 1;
            var result = new int[count];

            var list = new List<TimeStumpSortNode>();

            for (int i = min; i <= max; i++)
            {
                if (this.IsExistSaveFile(i))
                {
                    list.Add(new TimeStumpSortNode(i, this.GetTime(i)));
                }
                else
                {
                    // Empty slots get the minimum time so they sort after every real save.
                    list.Add(new TimeStumpSortNode(i, DateTime.MinValue));
                }
            }

            list.Sort(delegate (TimeStumpSortNode a, TimeStumpSortNode b)
            {
                return (b.time.CompareTo(a.time));
            });

            for (int i = 0; i < list.Count; i++)
            {
                result[i] = list[i].no;
            }

            return result;
        }

        /// <summary>
        /// 最初の空きファイルを探す
        /// <param name="no">空きがなかったしたら-1</param>
        /// </summary>
        public int SearchEmpty(int min, int max)
        {
            if (min > max)
            {
                return -1;
            }

            for (int i = min; i <= max; i++)
            {
                // A slot counts as free either when it has no recorded time or when its file is
                // missing, whichever check hits first.
                if (this.GetTime(i) == DateTime.MinValue)
                {
                    return i;
                }

                if (!this.IsExistSaveFile(i))
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// プレビューセーブデータを読み込む
        /// </summary>
        /// <param name="no">番号</param>
        public PreviewSaveDataCS2 PreviewLoad(int no)
        {
            return this.LoadPreviewData(no);
        }

        /// <summary>
        /// セーブデータを読み込む
        /// </summary>
        /// <param name="no">番号</param>
        /// <returns>読み込めたか</returns>
        public bool Load(int no)
        {
            var isSuccess = true;
            var variable = SingletonClass<Value.VariableData>.Instance.Data.GetVariable();
            var tempIntVariables = new List<int>();

            // Int variables 512 to 1023 are the reserved area; they are copied now and written
            // back at the end, so a load never changes them, even when it fails.
            for (int i = 0; i < 512; i++)
            {
                tempIntVariables.Add(variable.IntVariable[512 + i]);
            }

            this.SaveData = this.LoadData(no);

            if (this.SaveData == null)
            {
                isSuccess = false;
            }
            else
            {
                // Scene, graphics, sound and motion are torn down before the saved data is
                // applied; once the file reads successfully, any failure after this leaves the
                // screen cleared.
                var cs2Data = ModuleDalraDor2.DalraDor2.cs2Player.GetCs2Data();

                // 演出再生中止
                if (cs2Data.childFexScriptTask != null)
                {
                    cs2Data.childFexScriptTask.EndTask();
                }
                // The child effect task is cleared even when it was null so no finished task stays
                // referenced.
                cs2Data.childFexScriptTask = null;

                // プレーン情報削除
                cs2Data.ResetPlane();

                SingletonClass<Controller.GraphicController>.Instance.CommandClearAll(GraphicType.Bg);
                SingletonClass<Controller.GraphicController>.Instance.CommandClearAll(GraphicType.Cg);
                SingletonClass<Controller.GraphicController>.Instance.CommandClearAll(GraphicType.Eg);
                SingletonClass<Controller.GraphicController>.Instance.CommandClearAll(GraphicType.Fg);
                SingletonClass<Controller.GraphicController>.Instance.CommandClearAll(GraphicType.Fw);
                SingletonClass<Controller.EplPlaneController>.Instance.CommandClearAll();
                SingletonClass<Controller.SoundController>.Instance.CommandClearAll();
                // cs2Data has already been used above, so this null check never guards those
                // earlier calls.
                if (cs2Data != null)
                {
                    cs2Data.globalMotionManager.Terminate();
                }

                var maneger = SingletonClass<File.SaveLoadManager>.Instance;

                var scene = this.GetSceneScriptModel();
                // The buffer is copied before loading so the loader cannot alter the bytes held in
                // SaveData.
                var buffer = ArrayExtension.Copy(this.SaveData.GameSaveData);

                // VM
                if (!maneger.Load(File.SaveLoadManager.strSaveTypeGame, buffer))
                {
                    DalraDor.Log("Load Error");
                    DalraDor.Log(maneger.ErrorMessage.ToString());
                    isSuccess = false;
                }
                else
                {
                    // ロード後の変数
                    // VMのロードが失敗したときは、ゲームのデータが壊れてるのに上書くの危険なので

                    buffer = ArrayExtension.Copy(this.SaveData.VariableData);
                    var variableData = File.SaveBuffer.ObjectFromByteArray<Value.VariableSet>(buffer);
                    this.SetGlobalVariable(variableData);

                    // The restored variables are backed up at once so the next label change starts
                    // from the loaded values.
                    cs2Data.BackupValiable();

                    // The step buffer is read from the scene model that the VM load just restored,
                    // so this must follow the game-group load.
                    buffer = scene.StepSaveData != null ? ArrayExtension.Copy(scene.StepSaveData) : null;
                    // A null step buffer is skipped without error; only a failed load of a present
                    // buffer counts as failure.
                    if (buffer != null && !maneger.Load(File.SaveLoadManager.strSaveTypeStep, buffer))
                    {
                        DalraDor.Log("Load Error : StepSaveData");
                        DalraDor.Log(maneger.ErrorMessage.ToString());
                        isSuccess = false;
                    }

                    this.DebugSaveData(0, buffer);

                    if (this.SaveData.stringTable != null)
                    {
                        SingletonClass<GlobalData>.Instance.stringVariable.Import(this.SaveData.stringTable);
                    }

                    // メッセージウィンドウ行送り
                    cs2Data.wndInfo.SetCurrentSetName(this.SaveData.MessageWindowName);
                    cs2Data.messageWindow.ChangeWindow(Cs2MessageWindow.Mode.Normal);

                    // オートフェイス
                    cs2Data.autoFace = this.SaveData.enableAutoFace;
                    cs2Data.autoFaceMode = this.SaveData.autoFaceMode;

                    // フォールバック
                    cs2Data.routePathInfo.InportRoute(ModuleDalraDor2.DalraDor2.SaveManager.SaveData.routePathInfo);
                    cs2Data.routePathInfo.InportInitList(ModuleDalraDor2.DalraDor2.SaveManager.SaveData.initializePositionList);

                    // フォールバック戻り値
                    cs2Data.beforeSelInfo.Index = this.SaveData.beforeSelPathIndex;
                    cs2Data.beforeSelInfo.Step = this.SaveData.beforeSelStep;

                    // テロップのマップ
                    cs2Data.intMap.CopyFrom(this.SaveData.intMap);

                    // トーン
                    cs2Data.currentTone = new UnityEngine.Color32(100, 100, 100, 255);
                    if (this.SaveData.currentTone != null && this.SaveData.currentTone.Length >= 3)
                    {
                        cs2Data.currentTone.r = this.SaveData.currentTone[0];
                        cs2Data.currentTone.g = this.SaveData.currentTone[1];
                        cs2Data.currentTone.b = this.SaveData.currentTone[2];
                    }

                    // NOVELモード
                    cs2Data.novelPageTopIndex = this.SaveData.novelPageTopIndex;
                    cs2Data.mesMode = (Cs2Data.MesMode)this.SaveData.mesMode;
                    cs2Data.mesDraw = this.SaveData.mesDraw;

                    // パーティクル
                    cs2Data.globalMotionManager.InportParticleList(this.SaveData.Particle);
                    cs2Data.globalMotionManager.OnAfterLoad();

                    // ForceMesWndDel : 0以上の場合は、前回からの表示も継続して表示しない。
                    // セーブ・ロード後の表示が正しくないのでここで設定
                    cs2Data.ForceMesWndDel = this.SaveData.ForceMesWndDel;
                }
            }

            // 予約領域は変化しない
            for (int i = 0; i < 512; i++)
            {
                variable.IntVariable[i + 512] = tempIntVariables[i];
            }

            var result = isSuccess ? "OK" : "Error";
            DalraDor.Log("Load Status : " + result);

            return isSuccess;
        }

        /// <summary>
        /// セーブデータを読み込む
        /// </summary>
        /// <param name="no">番号</param>
        /// <returns>セーブデータ</returns>
        public SaveDataCS2 LoadData(int no)
        {
            var path = this.GetSaveFilePath(no);
            try
            {
                using (var io = global::DalraDor.Save.SaveIO.Create(global::DalraDor.Save.SaveIO.GetSaveDataName(no), global::DalraDor.Save.SaveIO.AccessMode.Read))
                {
                    // The file is accepted only when its game buffer is present and its checksum
                    // matches the one stored at save time; any other outcome, including a thrown
                    // exception, yields null.
                    var buffers = io.ReadBytes(path, true);
                    if (buffers == null)
                    {
                        return null;
                    }

                    using (var ms = new MemoryStream(buffers))
                    {
                        var result = Serializer.Deserialize<SaveDataCS2>(ms);
                        var saveData = result.GameSaveData;
                        if (saveData != null)
                        {
                            if (global::DalraDor.Utility.BinaryBuffer.GetCheckSum(saveData) == result.GameSaveDataCheckSum)
                            {
                                return result;
                            }
                        }

                        return null;
                    }
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// プレビューセーブデータを読み込む
        /// </summary>
        /// <param name="no">番号</param>
        /// <returns>セーブデータ</returns>
        public PreviewSaveDataCS2 LoadPreviewData(int no)
        {
            var path = this.GetPreviewSaveFilePath(no);

            try
            {
                // The preview is opened through the save-data name, while DeleteSaveFile uses the
                // preview-data name for the same file.
                using (var io = global::DalraDor.Save.SaveIO.Create(global::DalraDor.Save.SaveIO.GetSaveDataName(no), global::DalraDor.Save.SaveIO.AccessMode.Read))
                {
                    var buffers = io.ReadBytes(path, true);
                    if (buffers == null)
                    {
                        return null;
                    }

                    using (var ms = new MemoryStream(buffers))
                    {
                        return Serializer.Deserialize<PreviewSaveDataCS2>(ms);
                    }
                }
            }
            catch
            {
                return null;
            }
        }

        private void DebugSaveData(int no, byte[] data)
        {
        }

        /// <summary>
        /// セーブを行う
        /// </summary>
        /// <param name="no">番号</param>
        /// <param name="previewOnly">previewデータのみ</param>
        /// <param name="title">セーブタイトル</param>
        /// <returns>結果</returns>
        public bool Save(int no, bool previewOnly, string title = default)
        {
            var path = this.GetSaveFilePath(no);
            var previewPath = this.GetPreviewSaveFilePath(no);

            // まずセーブデータオブジェクトを作成する
            if (!previewOnly)
            {
                // With previewOnly the previous SaveData object is kept, and only the preview file
                // is rewritten.
                this.SaveData = new SaveDataCS2();
                this.SaveData.SetSaveInfo();
                this.SetSaveData(this.SaveData);
            }

            this.PreviewSaveData = new PreviewSaveDataCS2();
            this.PreviewSaveData.SetSaveInfo();

            using (var io = global::DalraDor.Save.SaveIO.Create(global::DalraDor.Save.SaveIO.GetSaveDataName(no), global::DalraDor.Save.SaveIO.AccessMode.Write))
            {
                // セーブデータ
                if (!previewOnly)
                {
                    using (var ms = new MemoryStream())
                    {
                        Serializer.Serialize(ms, this.SaveData);
                        // A failed write returns at once, so the timestamp and cache stay
                        // unchanged, but a save file already written is not rolled back when the
                        // preview write then fails.
                        if (!io.WriteBytes(path, ms.ToArray(), true))
                        {
                            return false;
                        }
                    }
                }

                // プレビューデータ
                using (var ms = new MemoryStream())
                {
                    Serializer.Serialize(ms, this.PreviewSaveData);
                    if (!io.WriteBytes(previewPath, ms.ToArray(), true))
                    {
                        return false;
                    }
                }
            }

            // Timestamp and cache change only after both writes succeed.
            SingletonClass<global::DalraDor.Save.SaveTime>.Instance.Update(no);
            SingletonClass<global::DalraDor.Save.SaveTime>.Instance.SaveList();
            SingletonClass<SaveCache>.Instance.Update(no, this.PreviewSaveData);
            return true;
        }

        /// <summary>
        /// セーブデータをセットする必要があるもの
        /// </summary>
        /// <param name="saveData">セーブデータ</param>
        private void SetSaveData(SaveDataCS2 saveData)
        {
            var scene = this.GetSceneScriptModel();

            // フレームワークなどの状態をバッファに取る
            scene.BeforeSave();

            // VM
            var buffer = SingletonClass<File.SaveLoadManager>.Instance.GetSaveData(File.SaveLoadManager.strSaveTypeGame);
            saveData.GameSaveData = buffer;
            // This checksum is the one LoadData checks; changing how GameSaveData is built
            // requires the checksum to be taken from the same bytes.
            saveData.GameSaveDataCheckSum = global::DalraDor.Utility.BinaryBuffer.GetCheckSum(buffer);

            // The backup taken at the last label change is saved rather than the live set, so a
            // save matches the step it resumes from.
            buffer = File.SaveBuffer.ObjectToByteArray(SingletonClass<GlobalData>.Instance.globalVariableSetBackup);
            saveData.VariableData = buffer;

            saveData.stringTable = SingletonClass<GlobalData>.Instance.stringVariable.Export();
            scene.AfterSave();
        }

        /// <summary>
        /// 状態管理用のスクリプトモデルを取得する
        /// </summary>
        /// <returns>スクリプト</returns>
        private ScriptModelCs2Scene GetSceneScriptModel()
        {
            return ModuleDalraDor2.DalraDor2.ScriptModelScene;
        }

        /// <summary>
        /// グローバル変数を取得する
        /// </summary>
        /// <returns>変数</returns>
        private Value.VariableSet GetGlobalVariable()
        {
            return SingletonClass<GlobalData>.Instance.globalVariableSet;
        }

        /// <summary>
        /// グローバル変数に値をセットする
        /// </summary>
        private void SetGlobalVariable(Value.VariableSet variableSet)
        {
            SingletonClass<GlobalData>.Instance.globalVariableSet.CopyValue(variableSet);
        }

        /// <summary>
        /// システムセーブを保存する
        /// </summary>
        public bool SaveGlobal()
        {
            var path = this.GetGlobalSaveFilePath();
            var saveData = new GlobalSaveDataCS2();
            saveData.SetSaveInfo();

            using (var ms = new MemoryStream())
            {
                // セーブデータ
                Serializer.Serialize(ms, saveData);

                using (var io = global::DalraDor.Save.SaveIO.Create(global::DalraDor.Save.SaveIO.GetSystemSettingName(), global::DalraDor.Save.SaveIO.AccessMode.Write))
                {
                    if (!io.WriteBytes(path, ms.ToArray(), true))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// システムセーブを読み込む
        /// </summary>
        public bool LoadGlobal()
        {
            var result = this.LoadGlobalData();
            if (result == null)
            {
                return false;
            }

            var o = SingletonClass<GlobalData>.Instance;

            bool isSuccess = true;

            // 変数
            {
                var intVariables = result.variableData;
                Value.Variable<int> intVariable;
                // When the int variables have a parent set, the global values are written to the
                // parent so they are shared rather than local.
                if (SingletonClass<Value.VariableData>.Instance.Data.IntVariable.ParentVariable != null)
                { intVariable = SingletonClass<Value.VariableData>.Instance.Data.IntVariable.ParentVariable; }
                else
                { intVariable = SingletonClass<Value.VariableData>.Instance.Data.IntVariable; }

                if (intVariables != null)
                {
                    for (int i = 0; i < intVariables.Count; i++)
                    {
                        // Global values fill indexes from 512 up, the reserved area that a slot
                        // load keeps unchanged.
                        intVariable[i + 512] = intVariables[i];
                    }
                }
            }

            // 既読
            if (o.alreadyReadInformation != null && result.alreadyReadInformation != null)
            {
                o.alreadyReadInformation.Import(result.alreadyReadInformation);
            }

            // スクショ
            if (o.alreadyViewedImageList != null && result.alreadyViewedImageList != null)
            {
                o.alreadyViewedImageList.Import(result.alreadyViewedImageList);
            }

            // no
            ModuleDalraDor2.DalraDor2.saveInformation.SetCurrentIndex(result.currentQuickSaveNo, result.currentAutoSaveNo, result.currentFavoriteVoiceSaveNo);

            // マップ
            o.intMap.CopyFrom(result.intMap);

            // 辞書ポインタ
            if (!string.IsNullOrEmpty(result.dictionary) && SingletonClass<GlobalData>.Instance.dictionary != null)
            {
                SingletonClass<GlobalData>.Instance.dictionary.Import(result.dictionary);
            }

            // Called without a null check, unlike the dictionary and read-state imports above.
            SingletonClass<GlobalData>.Instance.stringVariable.ImportGlobal(result.globalStringTable);

            return isSuccess;
        }

        /// <summary>
        /// 共通セーブデータを読む
        /// </summary>
        private GlobalSaveDataCS2 LoadGlobalData()
        {
            var path = this.GetGlobalSaveFilePath();

            try
            {
                using (var io = global::DalraDor.Save.SaveIO.Create(global::DalraDor.Save.SaveIO.GetSystemSettingName(), global::DalraDor.Save.SaveIO.AccessMode.Read))
                {
                    var buffers = io.ReadBytes(path, true);
                    if (buffers == null)
                    {
                        return null;
                    }

                    using (var ms = new MemoryStream(buffers))
                    {
                        return Serializer.Deserialize<GlobalSaveDataCS2>(ms);
                    }
                }
            }
            catch
            {
                return null;
            }
        }
    }
}
