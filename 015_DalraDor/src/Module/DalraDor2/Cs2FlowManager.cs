/*
 * Keeps a stack of flow objects for a scene task and runs only the top one each frame. Callers
 * push a flow by its Flow value, which MakeFlow turns into a new object bound to the current task.
 * Pushing sleeps the old top unless it is FeScript, and popping disposes the top and resumes the
 * one below. PopFlow and PopAllChildFlow never remove the bottom flow; only Clear does. Messages,
 * task changes and language changes are broadcast to every flow in the stack, top first.
 */
using System.Collections.Generic;

namespace DalraDor.Module.DalraDor2
{
    /// <summary>
    /// DalraDor2流れ制御管理クラス
    /// </summary>
    public class Cs2FlowManager
    {
        /// <summary>
        /// Every value here has a case in MakeFlow; several values share a class and differ only in
        /// constructor flags.
        /// </summary>
        public enum Flow
        {
            Sleep,
            Scene, // シーン実行中
            Movie, // ムービー再生中
            FeScript, // スクリプト実行
            FeScriptNoClear, // 場面表示を隠さないスクリプト実行
            FeScriptSelect, // 選択時ジャンプのスクリプト実行
            Fex,            // 拡張スクリプト起動
            FexSel,         // セレクト構文拡張スクリプト起動
            Fexend,
            Select, // 選択・ボタンセレクトジャンプ
            FrameOff, // メッセージフレーム消し
            FrameOn, // メッセージフレーム表示
            Config, // 起動モードで通常のコンフィグ
            Shortcut, // 起動モードでショートカットメニュー
            OpenSave, // セーブメニュー
            OpenLoad, // ロードメニュー
            OpenSaveNoThumbnail,    // サムネイルなしセーブメニュー
            OpenLoadNoThumbnail,    // サムネイルなしロードメニュー
            OpenLog, // バックログ(拡張スクリプト)
            Load, // メニュー→ロード
            StartLoad, // 起動→ロード
            LoadNoFade, // Exec専用ロード
            Pause, // 一時停止状態
            Jump, // ジャンプ動作中
            LogRet, // ログリターン動作中
            Back, // バック動作中
            ExButton, // ボタン拡張共
            LabelJump,		// ラベルジャンプ
            LuaScript ,     // Luaスクリプト　リザルト画面で使われるらしい。
        }

        /// <summary>
        /// Sent to all stacked flows through Message.
        /// </summary>
        public enum FlowMessage
        {
            OpenConfig,
            OpenSaveLoad,
            OpenLog,
            OpenExScript,

            CloseConfig,
            CloseSaveLoad,
            CloseLog,
            CloseExScript,

            HideWindow,
            ShowWindow,
        }

        private TaskCs2Scene cs2Task;
        /// <summary>
        /// The top element is the one Exec runs.
        /// </summary>
        private Stack<Cs2FlowBase> flowStack;
        /// <summary>
        /// Set to flowStack.Peek() after each push, pop or replace; null before the first push and
        /// after Clear.
        /// </summary>
        Cs2FlowBase currentFlow;
        /// <summary>
        /// Flows that are not told to Sleep when another flow is pushed on top of them; only
        /// FeScript is listed.
        /// </summary>
        HashSet<Flow> noPeakSleep;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public Cs2FlowManager(TaskCs2Scene task)
        {
            this.flowStack = new Stack<Cs2FlowBase>();
            this.noPeakSleep = new HashSet<Flow>()
            {
                Flow.FeScript,  // スクリプト実行は動きが止まるべきでない
            };
            // The stack is still empty here, so this only stores the task.
            this.ChangeTask(task);
        }

        /// <summary>
        /// 不要と成った場合に呼び出されるように。
        /// </summary>
        public void Dispose()
        {
            // Stack enumeration goes from top to bottom; the stack itself is left unchanged.
            foreach (var flowObj in this.flowStack)
            {
                if (flowObj != null)
                {
                    flowObj.Dispose();
                }
            }
        }

        /// <summary>
        /// TaskCs2Sceneを差し替える
        /// </summary>
        /// <param name="task">基準タスク</param>
        public void ChangeTask(TaskCs2Scene task)
        {
            this.cs2Task = task;
            // Existing flows are retargeted; flows created later get the task through MakeFlow.
            foreach (var flowObj in this.flowStack)
            {
                if (flowObj != null)
                {
                    flowObj.ChangeTask(task);
                }
            }
        }

        /// <summary>
        /// Flowスタックにプッシュし、プッシュしたFlow型インスタンスの参照を返す。
        /// 参照は、Flowインスタンス内に定義する独自のメソッドを使用したい場合に利用する
        /// </summary>
        /// <param name="flow">プッシュするFlow情報</param>
		/// <returns>プッシュしたFlow</returns>
        public Cs2FlowBase PushFlow(Flow flow)
        {
            // The new flow's constructor runs before the current flow is put to sleep, so its
            // setup sees the old flow still awake.
            var flowObj = this.MakeFlow(flow);
            // When no flow is made, the stack is unchanged and null is returned.
            if (flowObj != null)
            {
                if (this.currentFlow != null)
                {
                    // FeScript gets no Sleep call; every other previous top does.
                    if (!this.noPeakSleep.Contains(this.currentFlow.Flow))
                    {
                        this.currentFlow.Sleep();
                    }
                }

                this.flowStack.Push(flowObj);
                this.currentFlow = this.flowStack.Peek();
            }

            return flowObj;
        }

        /// <summary>
        /// Flowスタックから最後の要素を取り出す。
        /// 残要素が1の時、Flow.Sceneを先頭に積むので、破棄に対して要注意。
        /// </summary>
        public void PopFlow()
        {
            // With one or no flow left the call does nothing, so the bottom flow is never popped
            // or disposed here.
            if (this.flowStack.Count >= 2)
            {
                if (this.currentFlow != null)
                {
                    // The top flow is disposed while it is still on the stack, then removed.
                    this.currentFlow.Dispose();
                }

                this.flowStack.Pop();
                this.currentFlow = this.flowStack.Peek();

                if (this.currentFlow != null)
                {
                    this.currentFlow.Resume();
                    // On the newly exposed flow, Resume is called before Reactive.
                    this.currentFlow.Reactive();
                }
            }
        }

        /// <summary>
        /// Flowスタックから最後の要素を全て取り出す。
        /// 残要素が1の時、Flow.Sceneを先頭に積むので、破棄に対して要注意。
        /// </summary>
        public void PopAllChildFlow()
        {
            // Each popped flow is disposed once; the remaining bottom flow gets no Resume or
            // Reactive, unlike in PopFlow.
            while (this.flowStack.Count >= 2)
            {
                if (this.currentFlow != null)
                {
                    this.currentFlow.Dispose();
                }

                this.flowStack.Pop();
                this.currentFlow = this.flowStack.Peek();
            }
        }

        /// <summary>
        /// Flowスタックの最後の要素を置換する
        /// </summary>
        /// <param name="flow">置換するFlow情報</param>
        public void ChangeTopFlow(Flow flow)
        {
            // On an empty stack nothing happens; otherwise the new flow is built first, so a null
            // result leaves the old top in place.
            if (this.flowStack.Count > 0)
            {
                var flowObj = this.MakeFlow(flow);
                if (flowObj != null)
                {
                    if (this.currentFlow != null)
                    {
                        // The replaced flow is disposed, but the one below gets no Sleep or Resume
                        // because it stays covered.
                        this.currentFlow.Dispose();
                    }

                    this.flowStack.Pop();
                    this.flowStack.Push(flowObj);
                    this.currentFlow = this.flowStack.Peek();
                }
            }
        }

        /// <summary>
        /// Flow型定数から、Flowインスタンスを生成する。
        /// </summary>
        /// <param name="flow">Flow型定数</param>
        /// <returns>無効なFlow型定数の場合はnull</returns>
        private Cs2FlowBase MakeFlow(Flow flow)
        {
            Cs2FlowBase flowObj = null;

            switch (flow)
            {
                // 復帰処理の為に事前実施
                case Flow.Jump:
                    // Jump and LogRet share Cs2FlowJump; LogRet passes true and is what Cs2FlowLog
                    // pushes after a log return.
                    flowObj = new Cs2FlowJump(this, flow, this.cs2Task, false);
                    break;
                case Flow.LogRet:
                    flowObj = new Cs2FlowJump(this, flow, this.cs2Task, true);
                    break;

                  // 戻り処理の為に事前実施
                case Flow.Back:
                    flowObj = new Cs2FlowBack(this, flow, this.cs2Task);
                    break;

                  // ボタン拡張
                case Flow.ExButton:
                    flowObj = new Cs2FlowExButton(this, flow, this.cs2Task);
                    break;

                // ロード時の画面ブツリまで
                case Flow.Load:
                    // Load and LoadNoFade share Cs2FlowLoad; only the skipfade flag differs, and
                    // it is true for LoadNoFade.
                    flowObj = new Cs2FlowLoad(this, flow, this.cs2Task, false);
                    break;

                // 初期ロード
                case Flow.StartLoad:
                    flowObj = new Cs2FlowStartLoad(this, flow, this.cs2Task);
                    break;

                // 即ロード
                case Flow.LoadNoFade:
                    flowObj = new Cs2FlowLoad(this, flow, this.cs2Task, true);
                    break;

                // シーンは使わない筈
                case Flow.Sleep:
                    flowObj = new Cs2FlowSleep(this, flow, this.cs2Task);
                    break;
                    
                case Flow.Scene:
                    flowObj = new Cs2FlowScene( this, flow, this.cs2Task );
                    break;
                    
                // ビデオ再生流れ
                case Flow.Movie:
                    flowObj = new Cs2FlowMovieWithFade( this, flow, this.cs2Task );
                    break;

                // スクリプト
                case Flow.FeScript:
                    // FeScript, FeScriptNoClear and FeScriptSelect differ in two flags: NoClear
                    // passes false as the first, and Select passes true as the second.
                    flowObj = new Cs2FlowFeScript(this, flow, this.cs2Task, true, false );
                    break;

                case Flow.FeScriptNoClear:
                    flowObj = new Cs2FlowFeScript( this, flow, this.cs2Task, false, false );
                    break;

                // 拡張スクリプト
                case Flow.Fex:
                    // Fex and Fexend are built identically; FexSel passes true.
                    flowObj = new Cs2FlowFex( this, flow, this.cs2Task, false );
                    break;

                // セレクト
                case Flow.FexSel:
                    flowObj = new Cs2FlowFex( this, flow, this.cs2Task, true );
                    break;

                case Flow.Fexend:
                    flowObj = new Cs2FlowFex( this, flow, this.cs2Task, false );
                    break;

                // 選択時ジャンプ
                case Flow.FeScriptSelect:
                    flowObj = new Cs2FlowFeScript( this, flow, this.cs2Task, true, true );
                    break;

                // 選択肢表示
                case Flow.Select:
                    flowObj = new Cs2FlowSelect( this, flow, this.cs2Task );
                    break;

                // MSボタン時
                case Flow.FrameOff:
                    flowObj = new Cs2FlowFadeMessageWindow( this, flow, this.cs2Task, false );
                    break;

                case Flow.FrameOn:
                    flowObj = new Cs2FlowFadeMessageWindow( this, flow, this.cs2Task, true );
                    break;

                // 機能メニュー起動
                case Flow.Config:
                    // Config and Shortcut share Cs2FlowConfig, told apart by 0 and 1.
                    flowObj = new Cs2FlowConfig( this, flow, this.cs2Task, 0 );
                    break;

                case Flow.Shortcut:
                    flowObj = new Cs2FlowConfig( this, flow, this.cs2Task, 1 );
                    break;

                // セーブ/ロード起動
                case Flow.OpenSave:
                    // The first flag is true for the Load entries, and the second is false for the
                    // NoThumbnail entries.
                    flowObj = new Cs2FlowSaveLoad( this, flow, this.cs2Task, false, true );
                    break;

                case Flow.OpenLoad:
                    flowObj = new Cs2FlowSaveLoad( this, flow, this.cs2Task, true, true );
                    break;

                case Flow.OpenSaveNoThumbnail:
                    flowObj = new Cs2FlowSaveLoad( this, flow, this.cs2Task, false, false );
                    break;

                case Flow.OpenLoadNoThumbnail:
                    flowObj = new Cs2FlowSaveLoad( this, flow, this.cs2Task, true, false );
                    break;

                // バックログ起動
                case Flow.OpenLog:
                    flowObj = new Cs2FlowLog( this, flow, this.cs2Task );
                    break;

                // 一時停止動作
                case Flow.Pause:
                    flowObj = new Cs2FlowPause( this, flow, this.cs2Task );
                    break;

                // ラベルジャンプ
                case Flow.LabelJump:
                    flowObj = new Cs2FlowLabelJump( this, flow, this.cs2Task );
                    break;

                case Flow.LuaScript:        // 表示のみでメイン画面レイヤーを消す
                    // clear true hides the scene planes while the UI runs; select false leaves
                    // play mode unchanged.
                    flowObj = new Cs2FlowLua( this, flow, this.cs2Task, true, false );
                    break;
				
                // Reached only by values outside the named enum members, giving null.
                default:
                    break;
            }

            return flowObj;
        }

        /// <summary>
        /// Flowスタック中の最後の要素を指定のデルタ秒で進めます。
        /// 基本的にエンジンの外から呼び出し、Execメソッドを直接触らないようにして下さい。
        /// </summary>
        /// <param name="deltaTime">デルタ秒</param>
        public void Exec(float deltaTime)
        {
            // Only the top flow advances; flows beneath it get no Exec until they are on top
            // again.
            if (this.currentFlow != null)
            {
                this.currentFlow.Exec(deltaTime);
            }
        }

        /// <summary>
        /// Flowスタックからすべての要素を削除する。
        /// </summary>
        public void Clear()
        {
            // Flows are dropped without Dispose being called on them.
            this.flowStack.Clear();
            this.currentFlow = null;
        }

        /// <summary>
        /// 現在のFlowスタック内の要素数を得る。
        /// </summary>
		/// <returns>現在のFlowスタックの要素数</returns>
        public int GetFlowStackCount()
        {
            return this.flowStack.Count;
        }

        /// <summary>
        /// 現在のFlowを取得する
        /// </summary>
        /// <returns>Flow情報</returns>
        public Flow GetCurrentFlow()
        {
            // An empty stack reports Sleep, the same as a Sleep flow on top.
            if(this.currentFlow == null)
            {
                return Flow.Sleep;
            }

            return this.currentFlow.Flow;
        }

        /// <summary>
        /// フローへメッセージを送信する。
        /// </summary>
        public void Message(FlowMessage mes)
        {
            // Broadcast from top to bottom, so a flow that sends a message also receives it.
            foreach (var flowObj in this.flowStack)
            {
                if (flowObj != null)
                {
                    flowObj.Message(mes);
                }
            }
        }

        public void OnChangeLanguage()
        {
            foreach (var flowObj in this.flowStack)
            {
                // The null-conditional call skips null entries.
                flowObj?.OnChangeLanguage();
            }
        }
    }
}
