/*
 * Handles requests that arrive as ParamObject values on a Connection, dispatching first on Command
 * and then on Param. Config Get, Project Get and Scene List write the result into Tag and send the
 * same object back to its Sender. Variable Get does the same after setting Command and Param.
 * Scene Select and Step drive the script through the develop object and the DalraDorEvent
 * singleton and send nothing back, while Scene Get publishes to DeveloperTool instead. The
 * constructor captures the DevelopManager and DalraDor singletons, so both must be set up first.
 */
using System.Linq;
using DalraDor.Develop;
using DalraDor.JsonDictionary;
using DalraDor.MessagePackShare;
using DalraDor.MessagePipe;
using DalraDor.Script;
using MessagePack;

namespace DalraDor
{
    /// <summary>
    /// CS/CSRのリクエストごとの処理
    /// </summary>
    public class DevelopRequest
    {
        /// <summary>
        /// Every reply and publish goes through this connection, with replies addressed by the
        /// sender name carried in each request.
        /// </summary>
        private Connection<ParamObject> Connection;
        private DevelopManager manager;
        private DevelopBase develop;
        private DebugInfo debugInfo;

        /// <summary>
        /// DevelopManager must be initialized before construction, since DebugInfo is read once
        /// here and later Scene Get requests depend on it.
        /// </summary>
        public DevelopRequest(Connection<ParamObject> connection)
        {
            Connection = connection;
            manager = DevelopManager.Instance;
            develop = SingletonMonoBehaviour<DalraDor>.Instance.Develop;
            debugInfo = DevelopManager.Instance.DebugInfo;
        }

        public void RequestCommand(ParamObject data)
        {
            // Commands other than the four listed, and params a handler does not recognise, are
            // ignored and get no reply.
            switch (data.Command)
            {
                case "Config":
                    ConfigCommand(data);
                    break;

                case "Project":
                    ProjectCommand(data);
                    break;

                case "Scene":
                    SceneCommand(data);
                    break;

                case "Variable":
                    VariableCommand(data);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// クライアントへ返事をする
        /// </summary>
        /// <param name="data"></param>
        private void Response(ParamObject data)
        {
            // The incoming object is reused as the reply. For the callers here, Command and Param
            // are echoed back unchanged and only Tag carries the answer.
            string sender = data.Sender;
            Connection.Publish(sender, data);
        }

        public void Publish(string clientName, string command, string param, object tag)
        {
            if (Connection.ContainClient(clientName))
            {
                // Messages started from here name "DalraDor" as the sender, and they are dropped
                // when the named client is not connected.
                ParamObject param_object = new ParamObject("DalraDor")
                {
                    Command = command,
                    Param = param,
                    Tag = tag,
                };

                Connection.Publish(clientName, param_object);
            }
        }


        /// <summary>
        /// コマンドConfig
        /// </summary>
        /// <param name="data"></param>
        private void ConfigCommand(ParamObject data)
        {
            switch (data.Param)
            {
                // Tag comes in as the key path and goes back as the found value's text, or null
                // when nothing matches.
                case "Get":
                    //設定情報取得 Tag: Key
                    data.Tag = GetConfigString(data.Tag);
                    Response(data);
                    break;

            }

        }
    

        /// <summary>
        /// 設定取得文字列版
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private string GetConfigString(object data)
        {
            // A Tag that is not a string gives a null key, which GetConfig treats like an empty
            // path; for example, Tag 5 returns the whole config as text.
            string key = data as string;
            return GetConfig(key)?.ToString();
        }

        /// <summary>
        /// Configから値を探して返します
        /// nullの場合はunityのjsonオブジェクトになります
        /// エラーの場合はnull
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private JsonToken GetConfig(string path)
        {
            JsonObject config = manager.DevelopConfig.ConfigData;
            // Null, empty and a lone slash all select the root object; any other path is resolved
            // by JsonObject.Find.
            if (string.IsNullOrEmpty(path) || path == "/")
            {
                return config;
            }
            return config.Find(path);
        }

        private void ProjectCommand(ParamObject data)
        {
            switch (data.Param)
            {
                // Tag is replaced by the current data directory, the same value DevelopClient
                // returns for RequestCurrentDir.
                case "Get":
                    //現在のプロジェクトパスを返します
                    // Tag : dir
                    data.Tag = File.PackageManager.CurrentDataPath;
                    Response(data);
                    break;

                default:
                    break;

            }
        }

        /// <summary>
        /// シーンコマンドのリクエスト
        /// 利用可能なパラメータは以下
        /// List
        /// Select
        /// Step
        /// Get
        /// Tag : ラベル名
        /// </summary>
        /// <param name="data"></param>
        private void SceneCommand(ParamObject data)
        {
            switch(data.Param)
            {
                case "List":
                    //利用可能なラベルを返すーー Tag : ラベル名(string)配列

                    var scene_label = GetSceneLabels();
                    // Tag is null when no script model or label manager exists; otherwise it holds
                    // the names of all labels the manager returns.
                    data.Tag = scene_label == null ? null : scene_label.Keys.ToArray();
                    Response(data);
                    break;

                case "Select":
                    //指定したシーンから開始できるようにします Tag : labelName

                    var select_labels = GetSceneLabels();
                    // Select does nothing when Tag is not a string, no labels are available or the
                    // name is unknown. Otherwise the matching label is passed to
                    // CallEventSelectScene.
                    if (data.Tag is string label && select_labels != null && select_labels.TryGetValue(label, out var label_info))
                    {
                        develop.CallEventSelectScene(label_info);
                    }
                    break;

                case "Step":
                    //そのシーンに即座に跳ぶ。文法的に跳べなくなる可能性もある。
                    //Tag : labelName

                    if (data.Tag is string step_label)
                    {
                        // Unlike Select, the name is not checked against the known labels before
                        // the jump.
                        SingletonClass<DalraDorEvent>.Instance.JumpLabel(step_label, null);
                    }
                    break;

                case "Get":
                    //現在のシーンとスクリプトの位置情報を返す
                    //Tag : SceneTag
                    var data_sendbin = debugInfo.GetCurrentSceneText();

                    // This reply goes to DeveloperTool with DalraDor as the sender, whoever sent
                    // the request, and is dropped if that client is not connected.
                    Publish("DeveloperTool", "Scene", "Get", data_sendbin);
                    break;
            }
        }

        /// <summary>
        /// 認識できているシーンのラベルを取得する
        /// </summary>
        /// <returns></returns>
        private System.Collections.Generic.IReadOnlyDictionary<string, LabelInfo> GetSceneLabels()
        {
            ScriptModel script_model = develop.CurrentScriptModel;
            if (script_model == null)
            {
                return null;
            }

            LabelManager label_manager = script_model.LoaderModel.LabelManager;
            if (label_manager == null)
            {
                return null;
            }

            return label_manager.GetLabels();
        }

        /// <summary>
        /// 現在のタスク情報を取得
        /// </summary>
        /// <returns></returns>
        private ScriptTask GetCurrentScriptTask()
        {
            ScriptModel script_model = develop.CurrentScriptModel;
            if (script_model == null)
            {
                return null;
            }

            var tasks = script_model.ScriptTasks;
            if (tasks.Count == 0)
            {
                return null;
            }

            return tasks[0];
        }

        /// <summary>
        /// 変数コマンド　KeyValue
        /// </summary>
        /// <param name="data"></param>
        private void VariableCommand(ParamObject data)
        {
            switch (data.Param)
            {
                case "Get":
                    ResponseVariable(data);
                    break;
            }
        }

        private void ResponseVariable(ParamObject data)
        {
            string sender = data.Sender;
            // The reply reuses the request: Command and Param are set explicitly, and the global
            // variable set itself goes in Tag, addressed back to the sender.
            var variableSet = GlobalData.Instance.globalVariableSet;
            data.Command = "Variable";
            data.Param = "Get";
            data.Tag = variableSet;
            Connection.Publish(sender, data);
        }
    }
}
