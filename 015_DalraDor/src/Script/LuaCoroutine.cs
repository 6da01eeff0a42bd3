/*
 * Holds the constant names shared between C# and Lua scripts, and runs one Lua function as a
 * MoonSharp coroutine for a LuaTask. Start finds the function, or uses a closure given at
 * construction, converts the C# arguments to DynValues, creates the coroutine and resumes it once;
 * Resume continues it later. After each resume PostProcess drops the coroutine once it is no
 * longer suspended and adopts a LuaWait if the yielded value carries one, which UpdateWait then
 * polls. The static CurrentCoroutine is set only while a resume runs, and failures are recorded in
 * ErrorMessage and ErrorException instead of being thrown.
 */
using MoonSharp.Interpreter;
using System;
using DalraDor.Develop;

namespace DalraDor.Script
{
    /// <summary>
    /// LuaのAPIから参照する用の定数共有
    /// </summary>
    public class LuaConst
    {
        /// <summary> CSのAPIを静的に登録する際に用いるクラス名</summary>
        public const string apiCS = "cs";
        /// <summary> UIのAPIを静的に登録する際に用いるクラス名</summary>
        public const string apiUI = "ui";
        /// <summary> configのAPIを静的に登録する際に用いるクラス名</summary>
        public const string apiConfig = "config";
        /// <summary> シーン起動時に対象のLuaに通知する際使用する関数名 </summary>
        public const string methodStart = "Start";
        /// <summary> シーン起動後に対象のLuaに通知する際使用する関数名 </summary>
        public const string methodMain = "Main";
        /// <summary> シーン毎の更新で対象のLuaに通知する際使用する関数名 </summary>
        public const string methodUpdate = "Update";
        /// <summary> Lua内部で用いる名前</summary>
        public const string varName = "name";
        /// <summary> Lua</summary>
        public const string varAPI = "api";
        /// <summary> UIのひょっとするとまだ残っているかもしれない表示・非表示管理用の情報受渡</summary>
        public const string varStatus = "status";
        /// <summary> UIの表示・非表示に使用する関数名</summary>
        public const string methodOnActive = "OnActive";
        /// <summary> UIの読み込み時に使用する関数名</summary>
        public const string methodOnLoaded = "onLoad";
        /// <summary> UIのクリック時に使用する関数名</summary>
        public const string methodOnClick = "onClick";
        /// <summary> UIのフォーカスが当たった時に使用する関数名</summary>
        public const string methodOnFocus = "onFocus";
        /// <summary> UIのフォーカスが外れた時に使用する関数名</summary>
        public const string methodOnUnfocus = "onUnfocus";
        /// <summary> UIのフォーカス時にキャンセルボタンが押された時に使用する関数名</summary>
        public const string eventOnCancel = "onCancel";
        /// <summary> 入力補佐機能に使用する関数名</summary>
        public const string eventOnButton = "onButton";

    }

    /// <summary>
    /// Luaのコルーチン。
    /// </summary>
    public class LuaCoroutine
    {
        /// <summary>
        /// 実行中のコルーチン。
        /// </summary>
        public static LuaCoroutine CurrentCoroutine { get; private set; }
        /// <summary>
        /// Luaのコルーチン。
        /// </summary>
        public MoonSharp.Interpreter.Coroutine Coroutine { get; private set; }
        /// <summary>
        /// 親となるLuaのタスク。
        /// </summary>
        public readonly LuaTask Parent;
        /// <summary>
        /// Luaのコルーチンの名前。
        /// </summary>
        public readonly string FunctionName;
        /// <summary>
        /// 戻ってきた値。
        /// </summary>
        public DynValue ResultValue { get; private set; }
        /// <summary>
        /// 実行中。
        /// </summary>
        public bool IsRunning { get => Coroutine?.State == CoroutineState.Suspended; }
        /// <summary>
        /// Set only by the closure constructor; when present, Start runs it instead of looking up
        /// FunctionName.
        /// </summary>
        private readonly Closure closure;

        /// <summary>
        /// The interpreter is reached through the parent task, so Parent must be non-null before
        /// Start or Resume.
        /// </summary>
        private LuaInstance Lua { get => Parent.Lua; }
        /// <summary>
        /// Replaced by PostProcess when a resume yields a LuaWait, or directly by SetWait; nothing
        /// here clears it, so a later yield without a wait keeps the earlier one.
        /// </summary>
        public LuaWait luaWait { get; private set; }
        /// <summary>
        /// 待っている状態。
        /// </summary>
        public bool IsWaiting { get => luaWait?.IsWaiting ?? false; }
        /// <summary>
        /// スキップの指定。
        /// </summary>
        public bool IsSkipWait { get; private set; }
        /// <summary>
        /// Effect指定。
        /// </summary>
        public bool IsEffect { get; private set; }
        /// <summary>
        /// エラー時の例外情報。
        /// </summary>
        public System.Exception ErrorException { get; private set; }
        /// <summary>
        /// エラー時のメッセージ。
        /// </summary>
        public string ErrorMessage { get; private set; }

        /// <summary>
        /// 手動で使用しない。
        /// </summary>
        /// <param name="task">親となるLUaのタスク。</param>
        /// <param name="name">Luaのコルーチン名。</param>
        /// <param name="args">起動時のLuaの場合。</param>
        /// <returns>Luaのコルーチンのインスタンス。処理に失敗した場合はnull。</returns>
        public static LuaCoroutine Create(LuaTask task, string name, params object[] args)
        {
            // Construction and the first resume happen together; on failure the instance and its
            // error message are discarded and the caller only sees null.
            LuaCoroutine coroutine = new LuaCoroutine(task, name);
            if (!coroutine.Start(args)) return null;
            return coroutine;
        }

        /// <summary>
        /// 手動で使用しない。
        /// </summary>
        /// <param name="parent">親となるLUaのタスク。</param>
        /// <param name="functionName">Luaのコルーチン名。</param>
        public LuaCoroutine(LuaTask parent, string functionName)
        {
            Parent = parent;
            FunctionName = functionName;
        }

        /// <summary>
        /// 手動で使用しない。
        /// </summary>
        /// <param name="parent">親となるLUaのタスク。</param>
        /// <param name="func">Luaの関数。</param>
        public LuaCoroutine(LuaTask parent, Closure func)
        {
            Parent = parent;
            // The empty name only appears in error messages, since the closure is run directly.
            FunctionName = "";
            closure = func;
        }

        /// <summary>
        /// Once set, every later SetSkip call turns skipping on regardless of its argument.
        /// </summary>
        public void SetEffect() { IsEffect = true; }
        /// <summary>
        /// Skip is sticky: it is OR-ed in and never reset. Example: with IsEffect true, SetSkip()
        /// with the default false still sets IsSkipWait; with IsEffect false, SetSkip(false) leaves
        /// it unchanged.
        /// </summary>
        public void SetSkip(bool flag = false) { flag |= IsEffect; IsSkipWait |= flag; }
        public void SetWait(LuaWait wait) { luaWait = wait; }


        /// <summary>
        /// その時までをチェックした上でコルーチン内の待機フラグを更新する。
        /// </summary>
        /// <returns>待機中の判定を返す。</returns>
        public bool UpdateWait()
        {
            // With no wait assigned the coroutine counts as ready to continue; otherwise the wait
            // is updated first so the returned flag reflects the current moment.
            if (luaWait != null)
            {
                luaWait.Update();
                return luaWait.IsWaiting;
            }
            return false;
        }

        /// <summary>
        /// 手動で使用しない。
        /// </summary>
        /// <param name="args">起動時のLuaの場合。</param>
        /// <returns>自身のコルーチンを実行する。</returns>
        public bool Start(params object[] args)
        {
            // Errors from an earlier call are cleared so the fields describe only this attempt.
            ClearError();
            // A coroutine that is still suspended cannot be started again; it must finish first.
            if (IsRunning)
            {
                SetError($"コルーチン {FunctionName} はすでに実行中です");
                return false;
            }
            // A closure given at construction takes priority over looking up FunctionName in the
            // globals.
            var func = closure != null ? DynValue.NewClosure(closure) : Lua.GetFunction(FunctionName, args);
            if (func == null)
            {
                SetError($"対応する関数 {FunctionName} がありません");
                return false;
            }
            // A conversion failure sets its own message and aborts before any coroutine is
            // created.
            if (!ConvertArgs(out var luaArgs, args)) return false;
            try
            {
                // Published before the coroutine is created and resumed, so C# code called from
                // Lua during this resume can read it; it is reset on both the success and the
                // exception path.
                CurrentCoroutine = this;
                var coroutineDyn = Lua.Script.CreateCoroutine(func);
                Coroutine = coroutineDyn.Coroutine;
                // MoonSharp forces a yield after this many executed instructions, so a long loop
                // hands control back to C# instead of blocking; the coroutine is then suspended
                // and must be resumed like after a normal yield.
                Coroutine.AutoYieldCounter = 1000;

                ResultValue = Coroutine.Resume(luaArgs);
                // Must follow every resume: it clears Coroutine once the function has ended, which
                // is what makes IsRunning false.
                PostProcess();
            }
            catch (Exception e)
            {
                // Exceptions, Lua runtime errors included, are stored rather than rethrown, and
                // false is returned.
                SetError(e);
                CurrentCoroutine = null;
                return false;
            }
            CurrentCoroutine = null;
            return true;
        }

        /// <summary>
        /// 手動で使用しない。
        /// </summary>
        /// <param name="args">起動時のLuaの場合。</param>
        /// <returns>自身のコルーチンを再始動する。</returns>
        public bool Resume(params object[] args)
        {
            ClearError();
            // Only a suspended coroutine can be resumed; a finished one has Coroutine set to null,
            // so IsRunning is false.
            if (!IsRunning)
            {
                SetError($"コルーチン {FunctionName} を resume 出来ません");
                return false;
            }
            if (!ConvertArgs(out var luaArgs, args)) return false;
            try
            {
                CurrentCoroutine = this;
                ResultValue = Coroutine.Resume(luaArgs);
                PostProcess();
            }
            catch (Exception e)
            {
                SetError(e);
                CurrentCoroutine = null;
                return false;
            }
            CurrentCoroutine = null;
            return true;
        }

        /// <summary>
        /// Converts each C# argument through the interpreter, with null becoming nil. The first
        /// failure stops conversion and reports a 1-based position: a bad third argument gives the
        /// message for 3.
        /// </summary>
        private bool ConvertArgs(out DynValue[] luaArgs, params object[] args)
        {
            int len = args.Length;
            luaArgs = new DynValue[len];
            for (int i = 0; i < len; ++i)
            {
                if (Lua.TryNewDynValue(args[i], out var dyn)) luaArgs[i] = dyn;
                else
                {
                    SetError($"{i + 1}番目の引数は無効です");
                    return false;
                }
            }
            return true;
        }

        private void PostProcess()
        {
            // A finished coroutine is dropped so IsRunning reports false and Start may run the
            // function again.
            if (Coroutine.State != CoroutineState.Suspended)
            {
                Coroutine = null;
                return;
            }
            DynValue value = ResultValue;
            // A yield request, such as the one produced by the auto-yield counter, wraps the real
            // values; only the first of them is inspected.
            YieldRequest req = value.YieldRequest;
            if (req != null)
            {
                var temp = req.ReturnValues;
                if (temp.Length > 0) value = temp[0];
            }
            // Only a LuaWait in userdata is adopted; any other yielded value leaves luaWait
            // unchanged.
            if (value.UserData?.Object is LuaWait wait) luaWait = wait;
        }

        private void ClearError()
        {
            ErrorException = null;
            ErrorMessage = "";
        }
        private void SetError(string msg)
        {
            // Only the message is set; ErrorException stays null for errors found before any Lua
            // runs.
            ErrorMessage = msg;
        }
        private void SetError(System.Exception e)
        {
            ErrorException = e;
            // Interpreter exceptions use DecoratedMessage, which adds the script location to the
            // text.
            if (e is InterpreterException ie)
                ErrorMessage = ie.DecoratedMessage;
            else
                ErrorMessage = e.Message;
        }
    }
}
