/*
 * Turns one parsed script line into NovelCommandModel instances and queues them on a NovelCommand.
 * A caller first looks the command name up with TryGetCommand, which remembers the matching
 * delegate, then calls CallCommand, which stores the arguments, a fresh CommandResult and the
 * target NovelCommand in fields before invoking that delegate. The handler then reads its
 * arguments through the Get*Param helpers and reports work through Enqueue or SetEndFlag, all of
 * which rely on that per-call state. Separately, NormalizeKey expands target keys, including
 * bracketed lists and numeric ranges, into individual key strings.
 */
namespace DalraDor.Module.DalraDor2
{
    using System.Collections.Generic;
    using global::DalraDor.Command;
    using global::DalraDor.Controller;
    using global::DalraDor.Value;

    public class NovelCommandTable<T> where T : class, new()
    {
        protected delegate NovelCommandModel NovelCommandDelegate();

        protected enum CameraType
        {
            Unknown,
            Camera2D,
            Camera3D,
        }

        protected Cs2Player cs2Player;
        protected Cs2Data cs2Data;

        /// <summary>
        /// Arguments of the command currently being handled; replaced on each CallCommand, with
        /// paramLength cached alongside.
        /// </summary>
        protected string[] param;
        protected int paramLength;
        protected CommandResult Result;
        protected Dictionary<string, NovelCommandDelegate> NovelCommands;
        protected NovelCommandDelegate commandDelegate;

        private static char[] ParamSeparatorSpace = new char[] { ' ', '\t' };
        private static char[] ParamSeparatorComma = new char[] { ',' };
        private static char[] ParamSeparatorHyphen = new char[] { '-' };

        /// <summary>
        /// Returns an empty list for null, empty or whitespace-containing keys, and for keys that
        /// resolve to nothing; a bracketed key is expanded as a list, anything else yields at most
        /// one entry.
        /// </summary>
        public List<string> NormalizeKey(string key)
        {
            var keyArray = new List<string>();
            if (string.IsNullOrEmpty(key))
            {
                return keyArray;
            }

            if (0 <= key.IndexOfAny(ParamSeparatorSpace))
            {
                return keyArray;
            }

            var length = key.Length;
            // Both ends must be brackets, so a lone "[" with length 1 never enters this branch.
            if ('[' == key[0] && ']' == key[length - 1])
            {
                return NormalizeKeys(key.Substring(1, length - 2));
            }

            var _key = NormalizeKeyString(key);
            if (!string.IsNullOrEmpty(_key))
            {
                keyArray.Add(_key);
            }

            return keyArray;
        }

        /// <summary>
        /// Commas are handled before hyphens, so "1,3-5" splits into "1" and "3-5" and expands to
        /// "1","3","4","5".
        /// </summary>
        private static List<string> NormalizeKeys(string key)
        {
            var keyArray = new List<string>();
            if (0 <= key.IndexOf(','))
            {
                var keys = key.Split(ParamSeparatorComma);
                foreach (var subKey in keys)
                {
                    keyArray.AddRange(NormalizeKeys(subKey));
                }
                return keyArray;
            }

            // Once a hyphen is present the token never falls back to variable lookup: "5-3", "5-5"
            // and "-1" all give an empty list.
            if (0 <= key.IndexOf('-'))
            {
                var keys = key.Split(ParamSeparatorHyphen);
                int start, end;
                if (2 == keys.Length &&
                    int.TryParse(keys[0], out start) &&
                    int.TryParse(keys[1], out end) &&
                    0 <= start && 0 <= end && start < end)
                {
                    // The range is inclusive at both ends, so "3-5" adds three keys.
                    for (var i = start; i <= end; i++)
                    {
                        keyArray.Add(i.ToString());
                    }
                }
                return keyArray;
            }

            var _key = NormalizeKeyString(key);
            if (!string.IsNullOrEmpty(_key))
            {
                keyArray.Add(_key);
            }

            return keyArray;
        }

        /// <summary>
        /// Keys starting with '#' are passed through untouched; any other key is resolved as an
        /// integer, and a result below zero, including the -1 fallback, gives null, which callers
        /// drop.
        /// </summary>
        private static string NormalizeKeyString(string key)
        {
            //特殊キー
            if (0 < key.Length && '#' == key[0])
            {
                return key;
            }

            //変数形式
            var param = VariableData.Instance.GetParamInt(-1, key);
            if (param < 0)
            {
                return null;
            }

            return param.ToString();
        }

        /// <summary>
        /// Only a second token starting with '#' is resolved; on success the key is rebuilt from
        /// the first two tokens only, so "cam #x extra" becomes "cam 5" when #x resolves to 5,
        /// while a -1 result leaves the key unchanged.
        /// </summary>
        public static string ExpansionVariableKey(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return key;
            }

            var keys = key.Split(ParamSeparatorSpace);
            if (keys.Length <= 1)
            {
                return key;
            }

            // An empty second token, as from two spaces in a row, is left unexpanded.
            if (0 < keys[1].Length && '#' == keys[1][0])
            {
                var _key = VariableData.Instance.GetParamInt(-1, keys[1]);
                if (_key != -1)
                {
                    key = string.Format("{0} {1}", keys[0], _key);
                }
            }

            return key;
        }

        /// <summary>
        /// An out-of-range index returns defaultValue as is, without passing it through string
        /// conversion.
        /// </summary>
        public string GetStringParam(int index, string defaultValue = null)
        {
            if (this.paramLength > index)
            {
                return GetStringParam(param[index]);
            }

            return defaultValue;
        }

        public string GetStringParam(string prm)
        {
            return GlobalData.Instance.stringVariable.Convert(prm);
        }

        /// <summary>
        /// The default serves twice: when the index is out of range and as the fallback handed to
        /// GetParamInt for an unresolvable argument.
        /// </summary>
        public int GetIntParam(int index, int defaultValue = 0)
        {
            if (this.paramLength > index)
            {
                return GetIntParam(param[index], defaultValue);
            }

            return defaultValue;
        }

        public int GetIntParam(string prm, int defaultValue = 0)
        {
            return VariableData.Instance.GetParamInt(defaultValue, prm);
        }

        /// <summary>
        /// The return value reports only whether the argument exists, not whether it converted; an
        /// absent argument leaves time at defaultTime.
        /// </summary>
        public bool GetTimeParam(int index, out float time, float defaultTime = 0.0f)
        {
            var exist = this.paramLength > index;
            time = exist ?
                VariableData.Instance.GetParamFloat(defaultTime, param[index]) :
                defaultTime;
            return exist;
        }

        public UnityEngine.Color32 GetColorParam(int index, UnityEngine.Color32 defaultValue)
        {
            // No bounds check happens here; the whole param array and the start index are passed
            // on, so range handling rests with GetParamColor32.
            return VariableData.Instance.GetParamColor32(defaultValue, param, index, 3);
        }

        /// <summary>
        /// Returns null for a negative index, non-positive length, or an unreadable first
        /// component; later components are read in order and reading stops at the first one that is
        /// absent, "@" or non-numeric. With params "1","2","@","4" and length 4, only x=1 and y=2
        /// are set and "4" is never read.
        /// </summary>
        public VectorMask GetVectorParam(int index, int length = 4)
        {
            if (index < 0 || length <= 0)
            {
                return null;
            }

            var mask = new VectorMask(15);
            if (!this.GetVectorParamValue(index, out var value))
            {
                return null;
            }

            mask.x = false;
            mask.Value.x = value;
            if (length < 2 || !this.GetVectorParamValue(index + 1, out value))
            {
                return mask;
            }

            mask.y = false;
            mask.Value.y = value;
            if (length < 3 || !this.GetVectorParamValue(index + 2, out value))
            {
                return mask;
            }

            mask.z = false;
            mask.Value.z = value;
            if (length < 4 || !this.GetVectorParamValue(index + 3, out value))
            {
                return mask;
            }

            mask.w = false;
            mask.Value.w = value;

            return mask;
        }

        /// <summary>
        /// On every false return value stays 0.
        /// </summary>
        private bool GetVectorParamValue(int index, out float value)
        {
            value = 0.0f;

            // 無し
            if (this.paramLength <= index)
            {
                return false;
            }

            // @はスキップ
            if (this.param[index] == "@")
            {
                return false;
            }

            // 数値化
            var param = this.param[index].TrimEnd('%');
            if (!VariableData.Instance.CalcExpression(param, out _))
            {
                return false;
            }

            var _value = VariableData.Instance.ResultValue;

            // float
            if (_value.GetFloat(out var f))
            {
                value = f;
                return true;
            }

            // int
            if (_value.GetInt(out var i))
            {
                value = i;
                return true;
            }

            return false;
        }

        /// <summary>
        /// These field initializers run before any constructor body, so the virtual _Initialize
        /// called from the constructor already sees these instances.
        /// </summary>
        protected global::DalraDor.PlaneManager planeManager = PlaneManager.Instance;
        protected global::DalraDor.GraphicManager graphicManager = GraphicManager.Instance;
        protected global::DalraDor.RelativeStatusManager relativeStatusManager = RelativeStatusManager.Instance;
        protected global::DalraDor.CameraManager cameraManager = CameraManager.Instance;
        protected global::DalraDor.EplPlaneManager efkPlaneManager = EplPlaneManager.Instance;
        protected global::DalraDor.EmotePlaneManager emotePlaneManager = EmotePlaneManager.Instance;

        protected PlaneController planeController = PlaneController.Instance;
        protected GraphicController graphicController = GraphicController.Instance;
        protected RelativeStatusController cameraController2D = RelativeStatusController.Instance;
        protected CameraController cameraController3D = CameraController.Instance;
        protected EplPlaneController eplPlaneController = EplPlaneController.Instance;
        protected EmotePlaneController emotePlaneController = EmotePlaneController.Instance;

        protected NovelCommandTable()
        {
            this._Initialize();
        }

        /// <summary>
        /// Caches the player's data alongside the player, so a later change of the player's data is
        /// not seen until SetPlayer is called again.
        /// </summary>
        public void SetPlayer(Cs2Player player)
        {
            this.cs2Player = player;
            this.cs2Data = player.GetCs2Data();
        }

        public Cs2Player GetPlayer()
        {
            return this.cs2Player;
        }

        protected virtual void _Initialize()
        {
        }

        public NovelCommand NovelCommand { get; protected set; }

        /// <summary>
        /// Valid only after CallCommand has set NovelCommand.
        /// </summary>
        protected NovelCommandModel PlayingModel => this.NovelCommand.PlayingModel;

        /// <summary>
        /// A miss leaves commandDelegate null, and CallCommand invokes that field directly, so
        /// CallCommand must only follow a successful TryGetCommand.
        /// </summary>
        public virtual bool TryGetCommand(string command)
        {
            this.commandDelegate = null;
            return this.NovelCommands.TryGetValue(command, out this.commandDelegate);
        }

        /// <summary>
        /// 解析したコマンドに対応する非同期処理を行うメソッドを呼び出す
        /// </summary>
        public CommandResult CallCommand(NovelCommand novelCommand, string[] param, out NovelCommandModel model)
        {
            // State is stored before the delegate runs because the handler reads param,
            // paramLength and Result through the helpers rather than taking them as arguments.
            this.NovelCommand = novelCommand;
            this.param = param;
            this.paramLength = param.Length;
            this.Result = new CommandResult();

            model = this.commandDelegate();

            return this.Result;
        }

        /// <summary>
        /// Result exists only after CallCommand has started.
        /// </summary>
        public void SetEndFlag()
        {
            this.Result.IsEnd = true;
        }

        public void Enqueue(NovelCommandModel model)
        {
            this.NovelCommand.QueueCommandModel(model);
            // Queueing an End-type model also finishes the command, the same as SetEndFlag.
            if (model.Type == CommandType.End)
            {
                this.Result.IsEnd = true;
            }
        }

        public NovelCommandModel CreateModel()
        {
            return new NovelCommandModel(this.param);
        }

        /// <summary>
        /// Splits on a single space only, so a tab-separated key gives Unknown; "camera 0" gives
        /// Camera2D, "camera 1" and "camera 2" give Camera3D, and any other, non-numeric or absent
        /// second token gives Unknown.
        /// </summary>
        protected CameraType GetCameraType(string key)
        {
            var keys = key.Split(' ');
            if (keys.Length < 2)
            {
                return CameraType.Unknown;
            }

            if (!int.TryParse(keys[1], out var type))
            {
                return CameraType.Unknown;
            }

            switch (type)
            {
                case 0: return CameraType.Camera2D;
                case 1:
                case 2: return CameraType.Camera3D;
                default: return CameraType.Unknown;
            }
        }
    }
}
