/*
 * Base class for one running script: it holds the parsed LabelBlocks of a source, a VariableSet,
 * an exit code, and links to a parent task and its child tasks. A ScriptModel creates it, calls
 * Initialize to bind the owner model and the blocks, and then sets the source and TaskName. Play
 * walks lines until an input wait or a play wait stops it; at a block end it calls PlayNextBlock,
 * which here simply ends the task. Saving records the source, label, parent names, current label
 * and line, and variables, and OnAfterLoad uses them to relink the parent and restore the
 * position.
 */
using System.Collections.Generic;
using System.Linq;
using DalraDor.File;
using DalraDor.Value;

namespace DalraDor.Script
{
	public class ScriptTask : ISaveData, IScriptTask
	{
		public ScriptModel ScriptModel { get; protected set; }

		/// <summary>
		/// source ファイル
		/// </summary>
		public string SourceFileName { get; protected set; }

		/// <summary>
		/// ラベル
		/// </summary>
		public string LabelName { get; protected set; }

		/// <summary>
		/// 実行が終わったか
		/// </summary>
		public bool IsEnd { get; protected set; }

		/// <summary>
		/// 停止しているか
		/// </summary>
		public bool IsSleep { get; protected set; }

		/// <summary>
		/// Exitコード　正だと正常
		/// </summary>
		public int ExitCode { get; protected set; }

		/// <summary>
		/// ブロック情報
		/// </summary>
		public LabelBlocks LabelBlocks { get; protected set; }

		/// <summary>
		/// 変数へのポインタ
		/// </summary>
		public VariableSet Variable { get => variable; }

		/// <summary>
		/// 親ScriptTask (呼出側）
		/// </summary>
		public ScriptTask ParentScriptTask { get => parentScriptTask; }

		/// <summary>
		/// ScriptTask名
		/// </summary>
		public string TaskName { get => taskName; set => taskName = value; }

		/// <summary>
		/// Script実行順番　（小さいと先に実行）
		/// </summary>
		public int ExecuteOrder = 0;

		/// <summary>
		/// 変数情報
		/// </summary>
		private VariableSet variable = null;

		/// <summary>
		/// 親Task
		/// </summary>
		private ScriptTask parentScriptTask = null;

		/// <summary>
		/// 子供Taskのリスト
		/// </summary>
		private Dictionary<ScriptTask, bool> childrenScriptTasks = new Dictionary<ScriptTask, bool>();

		/// <summary>
		/// task名
		/// </summary>
		private string taskName = "unknown";

		/// <summary>
		/// プレイ入力待ち（メッセージ表示など）
		/// </summary>
		protected bool IsInputWait = false;


		/// <summary>
		/// プレイの先送り終了要請
		/// </summary>
		protected bool IsBlockSkip = false;

		public ScriptTask()
		{
		}

		/// <summary>
		/// ScriptTaskを新しく作成する。
		/// </summary>
		public virtual ScriptTask CreateTask()
		{
			// Subclasses override this so that a prototype task can create new instances of its
			// own type for ScriptModel.CreateTask.
			return new ScriptTask();
		}

		/// <summary>
		/// 初期化関数
		/// </summary>
		/// <param name="ownerScriptModel"></param>
		/// <param name="labelBlocks"></param>
		public void Initialize(ScriptModel ownerScriptModel, LabelBlocks labelBlocks)
		{
			this.ScriptModel = ownerScriptModel;
			this.LabelBlocks = labelBlocks;

			IsEnd = false;
			// -1 means no normal exit yet, since a positive code means success; calling Initialize
			// again also replaces the existing VariableSet.
			ExitCode = -1;

			Initialize();
		}

		/// <summary>
		/// 初期化関数
		/// </summary>
		protected virtual void Initialize()
		{
			// TaskCsScene calls this base method first, so the VariableSet exists before its own
			// setup runs.
			variable = new VariableSet();
		}

		/// <summary>
		/// 終了時の処理
		/// </summary>
		public virtual void EndTask()
		{
			// The owning ScriptModel drops an ended task from its list at its next SortTask.
			IsEnd = true;
			if(parentScriptTask != null)
			{
				parentScriptTask.ClearChild(this);
				parentScriptTask = null;
			}
			ClearChildren();
			ScriptModelManager.Instance.CallEventRemoveScriptTask(this);
		}

		/// <summary>
		/// 終了コードのセット
		/// </summary>
		/// <param name="code"></param>
		public virtual void SetExitCode(int code)
		{
			ExitCode = code;
		}


		/// <summary>
		/// ScriptのSourceをセットする。
		/// </summary>
		/// <param name="filename"></param>
		/// <param name="labelname"></param>
		public void SetSource(string filename, string labelname = "")
		{
			SourceFileName = filename;
			LabelName = labelname;
		}

		/// <summary>
		/// 親Taskを設定する
		/// </summary>
		public void SetParent(ScriptTask parent)
		{
			// Passing null only clears this side of the link. A non-null parent records this task
			// as its child and links this task's VariableSet to the parent's.
			parentScriptTask = parent;
			if(parent == null)
			{
				return;
			}
			parent.SetChild(this);
			// Before Initialize there is no VariableSet, so the variable link is not made at that
			// point.
			if(variable != null)
			{
				variable.SetParent(parent.variable);
			}
		}

		private void SetChild(ScriptTask child)
		{
			// The dictionary serves as a set, and every stored value is true.
			childrenScriptTasks[child] = true;
		}

		/// <summary>
		/// 子Taskを削除
		/// </summary>
		private void ClearChild(ScriptTask child)
		{
			childrenScriptTasks.Remove(child);
		}

		/// <summary>
		/// 子Taskの親をクリア
		/// </summary>
		private void ClearChildren()
		{
			foreach(KeyValuePair<ScriptTask, bool> kvp in childrenScriptTasks)
			{
				// SetParent(null) on a child does not touch this dictionary, so the dictionary is
				// not modified during the loop.
				kvp.Key.SetParent(null);
			}
			childrenScriptTasks.Clear();
		}

		/// <summary>
		/// シナリオ分岐の時に、メッセージやNextボタン表示とシナリオ送りを待つモード
		/// </summary>
		protected virtual bool IsPlayWait { get { return false; } }


		/// <summary>
		/// 一区切りまで（IsInputWaitがTrueになるor、ScriptTaskの終了まで）再生する。
		/// </summary>
		public virtual void Play()
		{
			// Keeps running while a block skip is requested, or while neither an input wait nor a
			// play wait is set. The current line is handled before the cursor steps, so PlayStep
			// sees each line exactly once; in this base class the first block end ends the task.
			while(IsBlockSkip || (!IsInputWait && !IsPlayWait))
			{
				if(LabelBlocks.IsEnd)
				{
					PlayNextBlock();
					if(IsEnd)
					{
						return;
					}
				}
                else
                {
                        PlayStep();
					LabelBlocks.StepLine();
				}

			}
		}

		/// <summary>
		/// sourceから+1行
		/// </summary>
		protected virtual void PlayStep()
		{
			// The base step reads the line without acting on it; TaskCsScene replaces this with
			// message and command handling.
			string line = LabelBlocks.GetLine();
		}
		/// <summary>
		/// 次のブロックへ移動 trueは残ブロックあり falseは現ブロックがシナリオ最後
		/// </summary>
		protected virtual bool PlayNextBlock()
		{
			// The base class has no further blocks, so reaching a block end finishes the task.
			IsEnd = true;
			return false;
		}

		/// <summary>
		/// シナリオを任意の場所へ。
		/// </summary>
		/// <param name="label">シナリオラベル</param>
		public virtual void NextScene(string label)
		{
			// Tries to jump within the blocks already loaded; a label that is not among them ends
			// the task.
			if(SetLabel(LabelBlocks.SplitName(label)))
				return;

			LabelInfo labelInfo = ScriptModel.LoaderModel.LabelManager.FindLabel(label);
			IsEnd = true;
		}

		/// <summary>
		/// シナリオ対象ポインタを任意の場所に飛ばす。
		/// </summary>
		protected virtual bool SetLabel(List<string> label)
		{
			// The flow model is told the label before the blocks jump, in the same order as
			// ScriptModel.CreateTaskFromLabel.
			ScriptModel.FlowModel.SetInitialLabel(label);
			return LabelBlocks.SetLabel(label);
		}

		/// <summary>
		/// 停止
		/// </summary>
		public virtual void Sleep()
		{
			// IsSleep is only a flag here; no method in this class checks it.
			IsSleep = true;
		}

		/// <summary>
		/// 再開
		/// </summary>
		public virtual void Resume()
		{
			IsSleep = false;
		}

		/// <summary>
		/// 言語の変更を通知
		/// </summary>
		public void ChangeLanguage()
		{
			// Notifies this task first and then recurses into each child, so a whole task tree
			// receives the change from the top down.
			OnChangeLanguage();
			foreach(KeyValuePair<ScriptTask, bool> kvp in childrenScriptTasks)
			{
				kvp.Key.ChangeLanguage();
			}
		}


		/// <summary>
		/// AppCore.Updateの呼出に合わせ、毎フレーム実行される
		/// </summary>
		/// <param name="deltaTime">前フレームからの時間</param>
		public virtual void OnUpdate(float deltaTime)
		{
		}

		/// <summary>
		/// 言語の変更通知の受取側
		/// </summary>
		public virtual void OnChangeLanguage()
		{
		}


		#region ISaveDataの実装

		/// <summary>
		/// OnLoadData only stores these values, and OnAfterLoad applies them later.
		/// </summary>
		protected string saveParentModelName = null;	//読み込み用ModelName
		protected string saveParentTaskName = null;		//読み込み用TaskName
		protected string saveCurrentLabel = null;		//読み込み用カレントラベル
		protected int saveCurrentLine = 0;				//読み込み用カレント行

		/// <summary>
		/// ScriptModel.OnLoadData reads "file" and "label" as literal strings, so these two values
		/// must stay in step with it.
		/// </summary>
		public const string strSourceFile    = "file";
		public const string strLabel     = "label";

		public const string strParentModel  = "parentModel";
		public const string strParentTask   = "parentTask";
		public const string strCurrentLabel = "currentLabel";
		public const string strCurrentLine  = "currentLine";

		public const string strVariable     = "variable";

		/// <summary>
		/// セーブ情報取得
		/// </summary>
		public virtual void OnSaveData(SaveBuffer saveBuffer)
		{
			saveBuffer.SetString(strSourceFile, SourceFileName);
			saveBuffer.SetString(strLabel, LabelName);


			// Parent keys are written only when a parent exists, and OnAfterLoad treats an empty
			// parent task name as no parent.
			if(ParentScriptTask != null)
			{
				string parentModelName = ParentScriptTask.ScriptModel.RegisterName;
				saveBuffer.SetString(strParentModel, parentModelName);

				string parentTaskName = ParentScriptTask.TaskName;
				saveBuffer.SetString(strParentTask, parentTaskName);
			}
			
			// The current label is stored as one joined name string and is restored later through
			// LabelBlocks.SetLabel.
			string currentLabel = LabelBlocks.JoinName(LabelBlocks.CurrentLabel);
			saveBuffer.SetString(strCurrentLabel, currentLabel);

			int currentLine = LabelBlocks.CurrentLine;
			saveBuffer.SetInt(strCurrentLine, currentLine);
			saveBuffer[strVariable] = SaveBuffer.ObjectToByteArray(variable);
		}

		/// <summary>
		/// セーブ情報配信
		/// </summary>
		public virtual bool OnLoadData(SaveBuffer saveBuffer)
		{
			// Returns false only when the variables cannot be deserialized; the parent and
			// position values are stored before that check either way.
			saveParentModelName	= saveBuffer.GetString(strParentModel);
			saveParentTaskName = saveBuffer.GetString(strParentTask);
			saveCurrentLabel = saveBuffer.GetString(strCurrentLabel);
			saveCurrentLine = saveBuffer.GetInt(strCurrentLine);
			VariableSet v = SaveBuffer.ObjectFromByteArray<VariableSet>(saveBuffer[strVariable]);
			if(v == null)
			{
				return false;
			}
			variable = v;
			return true;
		}

		/// <summary>
		/// デバッグ情報配信
		/// </summary>
		public virtual void OnDebugData(SaveBuffer saveBuffer, SaveDebugText text)
		{
			text.Add("file : " + saveBuffer.GetString(strSourceFile));
			text.Add("label : " + saveBuffer.GetString(strLabel));
			text.Add("parentModel : " + saveBuffer.GetString(strParentModel));
			text.Add("parentTask : " + saveBuffer.GetString(strParentTask));
			text.Add("currentLabel : " + saveBuffer.GetString(strCurrentLabel));
			text.Add(strCurrentLine + " : " + saveBuffer.GetInt(strCurrentLine));
			text.Add("variable" + " : " + "protobuffer");
		}

		public virtual bool OnAfterLoad()
		{
			if(!string.IsNullOrEmpty(saveParentTaskName))
			{
				ScriptModel model = ScriptModelManager.Instance[saveParentModelName];
				// The parent is looked up by its saved task name among the saved model's tasks, so
				// the link forms only when that parent is already in the model's list; the first
				// match wins.
				ScriptTask task = model.ScriptTasks.FirstOrDefault(o => o.TaskName == saveParentTaskName);
				if(task != null)
				{
					SetParent(task);
				}
			}

			// Seek runs after the label jump, so the saved line is applied once the saved label is
			// current.
			LabelBlocks.SetLabel(saveCurrentLabel);
			LabelBlocks.Seek(saveCurrentLine);

			return true;
		}

		/// <summary>
		/// ファイルに保存するキーの一覧を返す。
		/// 自動パックで使う
		/// </summary>
		public virtual List<string> GetSavePackKeys()
		{
			// The list covers every key that OnSaveData can write, including the optional parent
			// keys.
			List<string> keys = new List<string>() {
				strSourceFile,  strLabel,
				strParentModel,  strParentTask,
				strCurrentLabel,    strCurrentLine,
				strVariable
			};
			return keys;
		}

		#endregion

	}
}
