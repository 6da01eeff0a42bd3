/*
 * Wraps a script command's raw argument strings and reads them by index, either as raw text,
 * through the global string-variable converter, or as numbers and booleans evaluated by the shared
 * VariableData instance. FeScriptCommandTable<T> is a lazily created singleton base that maps
 * command names to handler delegates, which a subclass registers in _Initialize. Callers must call
 * TryGetCommand first: it stores the matched handler in a shared field. PlayCommand then wraps the
 * arguments in a CommandParam and runs that stored handler, or returns an empty WaitStatus when
 * nothing matched.
 */
using System;
using System.Collections.Generic;

using DalraDor;
using DalraDor.Value;

namespace DalraDor.Module.FeScript
{
    /// <summary>
    /// パラメーター参照クラス
    /// </summary>
    public class CommandParam
    {
        /// <summary>
        /// パラメーター配列
        /// </summary>
        string[] Param;

        /// <summary>
        /// パラメーター配列サイズを返す
        /// </summary>
        /// <value>The length.</value>
        public int Length
        {
            get { return Param.Length; }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="param">Parameter.</param>
        public CommandParam(string[] param)
        {
            // The array is stored, not copied, so SetString writes straight into the caller's
            // array.
            Param = param;
        }

        /// <summary>
        /// Cloning the array lets SetString on this copy change entries without touching the source
        /// CommandParam; the strings themselves are immutable, so a shallow clone is enough.
        /// </summary>
        public CommandParam(CommandParam commandParam)
        {
            // paramは基本的にコマンドで作られる物
            Param = (string[])commandParam.Param.Clone();
        }

        /// <summary>
        /// 指定されたパラメーター番号の文字列を返す
        /// 変数があれば変数から値を返す
        /// </summary>
        /// <returns>The string.</returns>
        /// <param name="no">No.</param>
        public string GetString(int no)
        {
            // An index at or past the end yields null instead of throwing.
            if (Param.Length <= no) {
                return null;
            }
            return GlobalData.Instance.stringVariable.Convert(Param[no]);
        }

        /// <summary>
        /// 指定されたパラメーター番号の文字列を返す
        /// </summary>
        /// <returns>The string beta.</returns>
        /// <param name="no">No.</param>
        public string GetStringBeta(int no)
        {
            if (Param.Length <= no) {
                return null;
            }
            // Unlike GetString, the text is returned as written, with no variable conversion.
            return Param[no];
        }

        /// <summary>
        /// 指定されたパラメーター番号の文字列をセットする
        /// </summary>
        /// <param name="no">No.</param>
        public void SetString(int no, string str)
        {
            // Writes past the end are silently ignored, so the array never grows.
            if (Param.Length <= no) {
                return;
            }
            Param[no] = str;
        }

        /// <summary>
        /// 指定されたパラメーター番号の文字列を返す
        /// 変数があれば変数から値を返す
        /// </summary>
        /// <returns>The int.</returns>
        /// <param name="no">No.</param>
        public int GetInt(int no)
        {
            // The fallback starts at 0 and is replaced by the shared default value when one is
            // set; it is used both for an out-of-range index and as the fallback handed to
            // GetParamInt.
            int def = 0;
            ValueBase defValue = VariableData.Instance.Data.DefaultValue;
            if (defValue != null) {
                defValue.GetInt(out def);
            }

            if (Param.Length <= no) {
                return def;
            }
            return VariableData.Instance.GetParamInt(def, Param[no]);
        }

        /// <summary>
        /// 指定されたパラメーター番号の文字列を返す
        /// 変数があれば変数から値を返す
        /// </summary>
        /// <returns>The int.</returns>
        /// <param name="no">No.</param>
        public int GetInt(int no, int def)
        {
            // The caller's def is used for the out-of-range return and for the parse. Afterwards
            // def is overwritten with the shared default value, if any, and stored back through
            // SetDefault. Example: with def 5 and a shared default holding 3, the parse falls back
            // to 5, then SetDefault(3) runs. An out-of-range index returns before SetDefault is
            // reached.
            ValueBase defValue = VariableData.Instance.Data.DefaultValue;
            if (Param.Length <= no) {
                return def;
            }
            var num = VariableData.Instance.GetParamInt(def, Param[no]);
            if (defValue != null) {
                defValue.GetInt(out def);
            }
            VariableData.Instance.Data.SetDefault(def);
            return num;
        }

        public bool GetBool(int no, bool def)
        {
            if (Param.Length <= no) {
                return def;
            }

            var variable = VariableData.Instance;
            string s;
            // The expression result lands in the shared ResultValue, so it must be read straight
            // after CalcExpression, before anything else evaluates an expression.
            if (variable.CalcExpression(Param[no], out s) == false) {
                return def;
            }

            // A boolean result wins. Otherwise an integer is treated C-style, so 0 gives false and
            // 2 gives true. Any other result type falls back to def.
            if (variable.ResultValue.GetBool(out var bol)) {
                return bol;
            }
            if (variable.ResultValue.GetInt(out var num)) {
                if (num == 0) {
                    return false;
                }
                return true;
            }
            return def;
        }

        /// <summary>
        /// 文字列連結
        /// </summary>
        /// <param name="separator">Separator.</param>
        /// <param name="startIndex">Start index.</param>
        /// <param name="count">Count.</param>
        public string Join(string separator, int startIndex, int count)
        {
            // string.Join throws ArgumentOutOfRangeException when startIndex plus count runs past
            // the array.
            return string.Join(separator, Param, startIndex, count);
        }

        /// <summary>
        /// 文字列連結
        /// </summary>
        /// <param name="separator">Separator.</param>
        public string Join(string separator)
        {
            // Null entries are joined as empty strings by string.Join.
            return string.Join(separator, Param);
        }
    }

    /// <summary>
    /// T is the concrete table subclass. It needs a public parameterless constructor so Instance
    /// can create it.
    /// </summary>
    public class FeScriptCommandTable<T> where T : class, new()
    {
        /// <summary>
        /// Handlers receive the player, an object list (null when the two-argument PlayCommand is
        /// used) and the wrapped arguments.
        /// </summary>
        protected delegate WaitStatus FeScriptCommandDelegate(FeScriptPlayer fesCommand, List<FeScriptObject> objects, CommandParam param);

        static object syncObj = new object();

        /// <summary>
        /// volatile plus the second null check inside the lock ensures only one T is built, even
        /// when several threads first touch Instance at once.
        /// </summary>
        static volatile T instance = null;

        /// <summary>
        /// Gets the I.
        /// </summary>
        /// <value>The i.</value>
        public static T Instance
        {
            get
            {
                if (instance == null) {
                    lock (syncObj) {
                        if (instance == null)
                            instance = new T();
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// Must be filled by a subclass's _Initialize before TryGetCommand is called.
        /// </summary>
        protected Dictionary<string, FeScriptCommandDelegate> FeScriptCommands;
        /// <summary>
        /// Holds the result of the last lookup and is shared by every caller of the singleton, so
        /// TryGetCommand and PlayCommand must be paired with no lookup in between.
        /// </summary>
        protected FeScriptCommandDelegate commandDelegate;

        protected WaitStatus emptyWaitStatus = new WaitStatus();

        protected FeScriptCommandTable()
        {
            // The virtual call runs the subclass override before the subclass constructor body has
            // run.
            _Initialize();
        }

        protected virtual void _Initialize()
        {

        }

        public virtual bool TryGetCommand(string command)
        {
            // A missed lookup leaves this null, so a following PlayCommand returns emptyWaitStatus
            // instead of rerunning the previous command.
            commandDelegate = null;
            return FeScriptCommands.TryGetValue(command, out commandDelegate);
        }

        public virtual WaitStatus PlayCommand(FeScriptPlayer fesCommand, string[] param)
        {
            if (commandDelegate == null) {
                return emptyWaitStatus;
            }
            // The argument array is wrapped without copying, so a handler's SetString changes the
            // caller's array.
            CommandParam p = new CommandParam(param);
            return commandDelegate(fesCommand, null, p);
        }

        public virtual WaitStatus PlayCommand(FeScriptPlayer fesCommand, List<FeScriptObject> objects, string[] param)
        {
            if (commandDelegate == null) {
                return emptyWaitStatus;
            }
            CommandParam p = new CommandParam(param);
            return commandDelegate(fesCommand, objects, p);
        }
    }
}
