/*
 * Coordinates the development-support tools as a singleton. Initialize must run first. It stores
 * the DevelopBase and creates DebugInfo and DevelopConfig. It finds the optional debug views on
 * objects held by the DalraDor singleton and builds a system input layer from KeyAssigns. On
 * Windows or Macintosh it also starts a DalraDorServer and a DevelopClient pipe. Update then polls
 * the assigned keys each frame to toggle views, flip the VRAM view, reload labels or copy debug
 * text. Label reloads refresh the scene list through a loading-end callback, which also asks a
 * connected DeveloperTool to list scenes. SyncGraphicStatus decodes GraphicStatus packets entry by
 * entry.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem;

using DalraDor.Develop;
using DalraDor.File;
using DalraDor.Input;
using DalraDor.MessagePackShare;
using DalraDor.Module;
using DalraDor.Script;
using DalraDor.Status;
using DalraDor.Value;

namespace DalraDor
{
    public class DevelopManager : SingletonClass<DevelopManager>
    {
        /// <summary>
        /// Values are cast to int and used as input slots in LayerInput, both when assigning in
        /// Initialize and when polling in Update.
        /// </summary>
        private enum KeyCode
        {
            Minus_A,
            VisualStatus,
            SceneSelect,
            VramView,
            ClipCopy,
            ReloadLabel,
        }

        /// <summary>
        /// Each entry lists the keyboard keys and gamepad buttons passed to LayerInput.Assign for
        /// that slot. Several entries mix both kinds, and gamepad Select appears under both Minus_A
        /// and SceneSelect.
        /// </summary>
        private Dictionary<KeyCode, List<object>> KeyAssigns = new Dictionary<KeyCode, List<object>>()
        {
            { KeyCode.Minus_A, new List<object>() { InputGamepadButton.Select, InputGamepadButton.South } },
            { KeyCode.VisualStatus, new List<object>() { Key.Q } },
            { KeyCode.SceneSelect, new List<object>() { Key.S, InputGamepadButton.Select } },
            { KeyCode.ReloadLabel, new List<object>() { Key.L } },
            { KeyCode.VramView, new List<object>() { Key.P } },
            { KeyCode.ClipCopy, new List<object>() { Key.C } },
        };

        /// <summary>
        /// 開発中の情報を記録するクラス
        /// 落としたときに情報を付けれればいいので・・・
        /// </summary>
        public DevelopBase developBase { get; private set; }

        /// <summary>
        /// おもにWindowsにて別プロセスの開発支援ソフトを使用する際の
        /// 処理を制御するクラスになります
        /// </summary>
        public DebugInfo DebugInfo { get; private set; }

        public DevelopConfig DevelopConfig { get; private set; }

        //Message
        private DebugMessageView debugMessageView;

        /// <summary>
        /// シーンセレクト画面
        /// </summary>
        private SceneSelectView sceneSelectView;


        /// <summary>
        /// ビジュアルステータスをデバッグ表示する画面
        /// </summary>
        private VisualStatusView visualStatusView;

        /// <summary>
        /// VRAMをデバッグ表示する画面
        /// </summary>
        private VramView vramView;

        private DevelopClient developClient;
        private LayerInput layerInput;
        private ModuleDalraDor2 cs2;
        private PythonInstance python;
        private DalraDorServer server;

        /// <summary>
        /// Start
        /// </summary>
        public void Initialize(DevelopBase _developBase)
        {
            //Status
            developBase = _developBase;

            // DevelopRequest reads DebugInfo from this singleton in its constructor, so any
            // DevelopRequest must be created after this line has run.
            DebugInfo = new DebugInfo(this);
            DevelopConfig = new DevelopConfig(this);
            //Message
            var scene = SingletonMonoBehaviour<DalraDor>.Instance.SceneSelectObject;
            // Each debug view is optional. A missing scene object leaves its field null, and every
            // later use of these three views goes through a null check.
            if (scene != null)
            {
                sceneSelectView = scene.GetComponent<SceneSelectView>();
            }

            scene = SingletonMonoBehaviour<DalraDor>.Instance.VisualStatusViewObject;
            if (scene != null)
            {
                visualStatusView = scene.GetComponent<VisualStatusView>();
            }

            scene = SingletonMonoBehaviour<DalraDor>.Instance.MessageLogViewObject;
            if (scene != null)
            {
                debugMessageView = scene.GetComponent<DebugMessageView>();
            }

            // Unlike the other views, the VRAM view is always created, so Update calls Flip on it
            // without a check.
            vramView = new VramView();

            // Sits on top of the system layers and lets the keys through to the layers below.
            layerInput = new LayerInput(InputLayerType.System, 0);
            layerInput.SetThrough(true);
            foreach (var assign in KeyAssigns)
            {
                layerInput.Assign((int)assign.Key, assign.Value);
            }

            var platform = Platform.Get();
            // WindowsInitialize also runs on Macintosh. On other platforms, server and
            // developClient stay null, so Publish, IsConnectClient and the tool part of
            // UpdateSceneList do nothing.
            if (platform == Platform.platform.Macintosh ||
                platform == Platform.platform.Windows)
            {
                WindowsInitialize();
            }

            TestInit();
        }

        /// <summary>
        /// Windows用の初期化設定
        /// </summary>
        private void WindowsInitialize()
        {
            // The server is started before the pipe client is constructed. DevelopClient starts
            // its reader thread only if its base reports a connection at that moment.
            server = new DalraDorServer();
            server.Start();
            developClient = new DevelopClient("DalraDor");
        }

        /// <summary>
        /// This only asks the client's reader thread to stop. The server is ended, disposed and set
        /// to null, so a second End call skips it.
        /// </summary>
        public void End()
        {
            developClient?.End();
            if (server != null)
            {
                server.End();
                server.Dispose();
                server = null;
            }
        }

        /// <summary>
        /// Meant to be polled every frame after Initialize; layerInput is created there, so calling
        /// Update before Initialize throws.
        /// </summary>
        public void Update()
        {
            if (layerInput[(int)KeyCode.SceneSelect].Down())
            {
                sceneSelectView?.DisplayToggle();
            }
            if (layerInput[(int)KeyCode.VisualStatus].Down())
            {
                visualStatusView?.ToggleView();
            }
            if (layerInput[(int)KeyCode.VramView].Down())
            {
                vramView.Flip();
            }
            if (layerInput[(int)KeyCode.ReloadLabel].Down())
            {
                ReloadLabel();
            }
            if (layerInput[(int)KeyCode.ClipCopy].Down())
            {
                SetDebugInfo();
            }
        }

        /// <summary>
        /// DebugMessageの表示設定を実施
        /// </summary>
        /// <param name="messages"></param>
        public void SetDebugMessage(string[] messages)
        {
            debugMessageView?.SetMessage(messages);
        }

        /// <summary>
        /// 書式化されたエラーのメッセージを出力します
        /// </summary>
        /// <param name="errorMessage"></param>
        public void SetDebugMessage(ErrorMessage errorMessage)
        {
            debugMessageView?.SetMessage(errorMessage.Errors.ToArray());
        }


        public bool IsConnectClient(string clientName)
        {
            // Reports false instead of throwing when no server exists.
            return server?.IsConnectClient(clientName) ?? false;
        }

        /// <summary>
        /// Pipeを経由してデータを送信する
        /// </summary>
        public void Publish(string clientName, string command, string param, object tag)
        {
            // Messages are dropped, not queued, when there is no server or the named client is not
            // connected.
            if (server == null)
            {
                return;
            }

            if (IsConnectClient(clientName))
            {
                ParamObject param_object = new ParamObject()
                {
                    Command = command,
                    Param = param,
                    Tag = tag,
                };

                server.Publish(clientName, param_object);
            }
        }

        public void DebugLog(string msg)
        {
            // The log text travels as the Tag, with Command Log and Param None, to the client
            // named DeveloperTool.
            Publish("DeveloperTool", "Log", "None", msg);
        }

        public void SetDebugInfo()
        {
            var text = DebugInfo.GetDebugText();
            UnityEngine.Debug.Log(text);
            // Besides being logged, the debug text is placed on the system clipboard through
            // GUIUtility.systemCopyBuffer.
            UnityEngine.GUIUtility.systemCopyBuffer = text;
        }

        /// <summary>
        /// 読み込んでいるつもりになるcat.sys
        /// </summary>
        public void ReloadLabel()
        {
            var labelManager = developBase.CurrentScriptModel.LoaderModel.LabelManager;
            // The view is first put into its updating state. The callback is registered before
            // enumeration starts. If a load is already running, no new enumeration begins, and
            // UpdateSceneList runs when that load ends.
            UpdatingSceneList();

            bool IsLoading = labelManager.IsLoading;
            labelManager.SetLoadingEndCallback(() => UpdateSceneList());
            if (!IsLoading)
            {
                labelManager.EnumerateLabels();
            }
        }

        /// <summary>
        /// 現在読み込んでいるラベル情報を表示を更新
        /// </summary>
        public void DisplayLabel()
        {
            // When labels are not ready, the reload path refreshes the list through its
            // loading-end callback, so the direct refresh is skipped.
            if (!developBase.CurrentScriptModel.LoaderModel.LabelManager.IsOK)
            {
                ReloadLabel();
                return;
            }
            UpdateSceneList();
        }

        public void UpdatingSceneList()
        {
            if (sceneSelectView != null)
            {
                sceneSelectView.UpdatingSceneList();
            }
        }

        public void UpdateSceneList()
        {
            if (sceneSelectView != null)
            {
                sceneSelectView.UpdateSceneList();
            }

            if (server != null && server.IsConnectClient("DeveloperTool"))
            {
                // Command Scene with Param List is the pair that DevelopRequest.SceneCommand
                // answers with the label names; DeveloperTool is set as the sender.
                ParamObject param_object = new ParamObject("DeveloperTool")
                {
                    Command = "Scene",
                    Param = "List",
                };
                server.RequestCommand(param_object);
            }
        }

        private ModuleDalraDor2 GetDalraDor2()
        {
            // The module is cached on first lookup; a null result is looked up again on the next
            // call.
            if (cs2 == null)
            {
                cs2 = SingletonClass<ModuleManager>.Instance.GetModule<ModuleDalraDor2>();
            }

            return cs2;
        }

        /// <summary>
        /// メッセージボックスを表示する
        /// </summary>
        /// <param name="title"></param>
        /// <param name="message"></param>
        public void MessageBox(string title, string message)
        {
        }

        void TestInit()
        {
            var s = SingletonClass<SaveLoadManager>.Instance;
        }

        /// <summary>
        /// Test Input F1キー
        /// </summary>
        void TestF1()
        {
            TestGetPixel();
        }

        private void TestGetPixel()
        {
            CsGraphicAtrasTexture texture = new CsGraphicAtrasTexture();
            texture.IsTextureReadable = true;
            if (!texture.ReadFile("gg_colortest"))
            {
                UnityEngine.Debug.Log("read file error");
                return;
            }

            // Sample points include the origin and a run of x values from 315 to 320 at y 200.
            // Only points that TryGetPixelByOffset rejects are logged, and the returned color is
            // not used.
            List<UnityEngine.Vector2> tests = new List<UnityEngine.Vector2>();
            tests.Add(new UnityEngine.Vector2(0, 0));
            tests.Add(new UnityEngine.Vector2(160, 100));
            tests.Add(new UnityEngine.Vector2(315, 200));
            tests.Add(new UnityEngine.Vector2(316, 200));
            tests.Add(new UnityEngine.Vector2(317, 200));
            tests.Add(new UnityEngine.Vector2(318, 200));
            tests.Add(new UnityEngine.Vector2(320, 200));
            tests.Add(new UnityEngine.Vector2(480, 300));
            tests.Add(new UnityEngine.Vector2(1120, 0));
            foreach (var test in tests)
            {
                if (!texture.TryGetPixelByOffset(test, out var color, 128))
                {
                    UnityEngine.Debug.Log("point outside");
                }
            }

            texture.Dispose();
        }

        /// <summary>
        /// Test Input F4 Key
        /// </summary>
        void TestF4()
        {
            UnityEngine.Debug.Log("Test Load");
        }

        /// <summary>
        /// Test Input F5 Key
        /// </summary>
        void TestF5()
        {
            UnityEngine.Debug.Log("Test Save");
            GetDalraDor2().SaveData(1, false, null);
        }

        /// <summary>
        /// DebugTest
        /// </summary>
        void DebugTest()
        {
            // Builds the same GraphicStatus packet as DevelopClient.RequestGraphicStatus and feeds
            // it straight into SyncGraphicStatus, so the decoding path runs without a pipe.
            GraphicManager CommonVisualStatusTypeManager = KeyManager<GraphicManager, CsGraphic>.Instance;
            string[] names = CommonVisualStatusTypeManager.Keys.ToArray();
            
            SaveBuffer graphic_data = new SaveBuffer();
            graphic_data.OnSaveDataProcess(CommonVisualStatusTypeManager, false);

            PipedData pipedData = new PipedData("GraphicStatus");
            pipedData.FromSaveBuffer(graphic_data);
            SyncGraphicStatus(pipedData);
        }

        public void SyncGraphicStatus(PipedData data)
        {
            // Only the cg graphic type is synchronized through this overload.
            SyncGraphicStatus(data, TargetGraphicType.cg);
        }

        private void SyncGraphicStatus(PipedData data, TargetGraphicType type)
        {
            int index = 0;
            while(true)
            {
                // Entries are keyed by the type name, a space and a running index from 0. The loop
                // stops at the first missing key, so with keys for indexes 0, 1 and 3, only 0 and
                // 1 are read.
                string filename = $"{type.GetTypeName()} {index}";

                byte[] array = data[filename];
                if (array == null)
                {

                    break;
                }

                SyncGraphicStatus(type, index, array);
                index++;
            }
            
        }

        private void SyncGraphicStatus(TargetGraphicType type, int index, byte[] array)
        {
            SaveBuffer buffer = SaveBuffer.FromByteArray(array);
            // Each entry is itself a SaveBuffer holding a status blob and a filename. Both keys
            // are registered before Unpack is called.
            buffer.AddPackKeys(new string[] { "status", "filename" });
            buffer.Unpack();

            SaveBuffer status_buffer = SaveBuffer.FromByteArray(buffer["status"]);
            CommonVisualStatusSet status = new CommonVisualStatusSet();
            // The status blob is loaded into a fresh CommonVisualStatusSet, whose newVisualStatus
            // then holds the decoded state.
            status_buffer.OnLoadDataProcess(status);
            var newvs = status.newVisualStatus;

            string filename = buffer.GetString("filename");

            var isDisplay = newvs.IsDisplay;
        }
    }

}
