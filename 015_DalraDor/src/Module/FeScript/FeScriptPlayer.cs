/*
 * Runs one label-block script frame by frame. Initialize reads the DEFINE, PRELOAD, OBJECT and
 * KEYBLOCK blocks to build the script objects, the image cache and the key areas. Start jumps to
 * the START block, and each Play call steps lines through PlayCommand until a wait status holds
 * the script. CallTag and CallHandler save the read position on a call stack or a separate handler
 * stack, and PopCurrent returns to it when a block ends. Before stepping, SetupSystemValue makes
 * the private variable set current in the shared VariableData and writes input state, the child's
 * exit code and the frame count into reserved variables.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using DalraDor.AddOn;
using DalraDor.Config;
using DalraDor.Develop;
using DalraDor.Module.DalraDor2;
using static DalraDor.Module.ModuleFeScript;
using DalraDor.Script;
using DalraDor.UI;
using DalraDor.Value;
using UnityEngine;
using VContainer;

namespace DalraDor.Module.FeScript
{
	/// <summary>
	/// Holds all interpreter state for one ScriptTask: the read position inside LabelBlocks, the
	/// two return stacks, the current wait, the private variables, any child task and the script
	/// objects.
	/// </summary>
	public class FeScriptPlayer
	{
		/// <summary>
		/// At most one child of each kind is held. BoolChildFeScript and BoolChildScript refuse to
		/// start another while their field is set. SetupSystemValue takes the exit code from the
		/// first non-null of the script task, the add-on object and the UI container, in that
		/// order.
		/// </summary>
		public ScriptTask ChildScriptTask;
		public AddOnGameObject ChildGameObject;
		public UIContainer UIScript;

		private LabelBlocks LabelBlocks;
		public FeScriptObjectManager ObjectManager { get; private set; }
		/// <summary>
		/// Return positions pushed during normal play by CallTag. JumpCurrentTag empties it, so a
		/// jump made inside a called tag forgets every pending return.
		/// </summary>
		private Stack<LabelBlocks.CurrentStock> CallStack = new Stack<LabelBlocks.CurrentStock>();
		/// <summary>
		/// Return positions pushed while IsInterruptHandler is set. They are kept apart from
		/// CallStack so a handler's calls and returns do not touch it. CallHandler empties this
		/// stack when it finishes.
		/// </summary>
		private Stack<LabelBlocks.CurrentStock> HandlerStack = new Stack<LabelBlocks.CurrentStock>();
		private FeScriptIfElseStateManager IfElseStateManager;
		/// <summary>
		/// Set by JumpCurrentTag. The next read of IsPlayWait clears the wait status, so a jump
		/// does not inherit the wait that was active before it.
		/// </summary>
		private bool ClearWait;
		/// <summary>
		/// The delta of the current Play call. IsPlayWait counts WaitTime waits down by it, so a
		/// zero-delta Play never advances a timed wait.
		/// </summary>
		public float DeltaFrameCount;
		public WaitStatus WaitStatus { get; set; } = new WaitStatus();
		public KeySkipStatus KeySkipStatus { get; } = new KeySkipStatus();
		/// <summary>
		/// Cancels the current wait on the next IsPlayWait read, but only outside a handler. While
		/// a handler runs, the flag stays set until the handler has been left.
		/// </summary>
		public bool BreakWait { get; set; }
		/// <summary>
		/// Set by steps that have already placed the read position themselves (jumps, calls,
		/// if/else seeks, BreakTag). Play then skips its StepLine(1) after that line. Play clears
		/// the flag before every step.
		/// </summary>
		private bool DontStepLine;
		private ImageFileManager ImageFileManager;
		/// <summary>
		/// Frames since StartFrameCounter. Play recomputes it from the FPS timer, and scripts read
		/// it as _FRAME_.
		/// </summary>
		private uint FrameCounter;
		private uint StartFrameCounter;
		public FesLayerSet FesLayerSet { get; private set; }
		private VariableSet PrivateVariableSet;
		/// <summary>
		/// Set once by Start. Play does nothing until then.
		/// </summary>
		private bool IsPlaying;
		private Dictionary<int, CsGraphic> ReferenceGraphic;
		/// <summary>
		/// Last seen pushed objects and cancel state. SetupSystemValue compares against them so
		/// that _CLICK_L_ and _CLICK_R_ report a value only on the Play call where the state
		/// changes.
		/// </summary>
		private FeScriptObject ClickLObject;
		private FeScriptObject ClickRObject;
		private bool ClickCancel;
		public FeScriptButtonManager FesButtonManager { get; private set; }
		public ImageRegistTable ImageRegistTable;
		/// <summary>
		/// Set through Pause. MessageBox sets it while its dialog is open, and Play returns at once
		/// while it is set.
		/// </summary>
		private bool PausePlayer;
		/// <summary>
		/// Play clears this before each stepping pass. When a command sets it during the pass, Play
		/// runs another full pass within the same call.
		/// </summary>
		public bool PlayOneMore { get; set; }
		public ScriptTask MyScriptTask { get; private set; }
		/// <summary>
		/// The object a handler was called for. FindObjects resolves "@" to it, and InHandler
		/// reports whether it is set.
		/// </summary>
		private FeScriptObject CurrentAtObject;
		/// <summary>
		/// True only inside CallHandler. It routes PushCurrent and PopCurrent to HandlerStack and
		/// changes how the end of a block is handled in Play.
		/// </summary>
		private bool IsInterruptHandler { get; set; }
		/// <summary>
		/// When set, Dispose saves ConfigData. UpdateConfig sets it, and so does Play after
		/// applying sound settings.
		/// </summary>
		private bool IsUpdateConfig;
		public bool IsUpdateSoundConfig;
		/// <summary>
		/// While set, Play returns early unless it is called with playSleep. CallHandler passes
		/// allowAutoLabel as that argument.
		/// </summary>
		public bool IsSleepTask;
		//フォント切り替えの管理用
		public FontManager FontManager;

		//画面コーナーボタンの名前
		public string NameBackGroundButton { get; } = "_BGBUTTON_";

		/// <summary>
		/// The ObjectManager is created before the background button object is made through it, and
		/// FesLayerSet is read before it is handed to the button manager. The private variables are
		/// the task's own Variable set, zeroed by CreatePrivateVariable.
		/// </summary>
		public FeScriptPlayer(LabelBlocks labelBlocks, ScriptTask myTask)
		{
			LabelBlocks = labelBlocks;
			MyScriptTask = myTask;
			IfElseStateManager = new FeScriptIfElseStateManager(LabelBlocks);
			this.ImageFileManager = SingletonClass<ImageFileManager>.Instance;
			this.ObjectManager = new FeScriptObjectManager(this);
			this.FesLayerSet = KeyManager<LayerSetManager, CsLayerSet>.Instance.DefaultFesLayerSet;
			// Base frame for FrameCounter. ResetFrameCounter moves it to the current frame.
			StartFrameCounter = SingletonMonoBehaviour<DalraDor>.Instance.FpsTimer.Frame;
			FesButtonManager = new FeScriptButtonManager(this, this.FesLayerSet);

			//画面コーナーボタンの作成
			this.ObjectManager.CreateObject(FeScriptObject.ObjectType._BGBUTTON_, NameBackGroundButton, 1);

			CreatePrivateVariable(myTask.Variable);
			ReferenceGraphic = new Dictionary<int, CsGraphic>();
		}

		//2022/12/12　PV追加対応------------ここから
		public CsVram CurrentVram { get; private set; }
		/// <summary>
		/// Chosen by InitializeVram. BoolChildFeScript passes it on, so a child script draws to the
		/// same VRAM as this player.
		/// </summary>
		public SystemData.ReferenceVram ReferenceVram { get; private set; }
		//2022/12/12　PV追加対応------------ここまで

		public void Initialize(SystemData.ReferenceVram vram, int bgbtnpri = 1000)
		{
			// Initialization runs in this order: VRAM choice, preload cache, DEFINE objects,
			// OBJECT parameters and KEYBLOCK areas, then the background button priority.
			// InitializeObject applies its parameters after the DEFINE blocks have been read.
			PausePlayer = false;
			InitializeVram(vram);
			InitializeCache();
			CreateObject();
			InitializeObject();
			GetKeyBlock();
			SetBGButtonPriority(bgbtnpri);
			SingletonMonoBehaviour<Cs2InputManager>.Instance.ResetCursorArea();
			DebugTime.Start();
		}

		//デバッグタイマー：スクリプトが適正な時間で停止しているか計測する
		public Stopwatch DebugTime = new Stopwatch();

		/// <summary>
		/// Child tasks are ended first. The script objects are then deleted and every image loaded
		/// with this player as owner is released. Config changes made during play are saved once,
		/// here.
		/// </summary>
		public void Dispose()
		{
			ExitChildTask();
			if (this.ObjectManager != null)
			{
				this.ObjectManager.DeleteAllObject();
			}

			ReferenceGraphic.Clear();
			this.ImageFileManager.Release(this);
			if (IsUpdateConfig)
			{
				SingletonClass<ConfigData>.Instance.Save();
				IsUpdateConfig = false;
			}
		}

		//@prm sceneTask
		public void ChangeSceneTask(ScriptTask sceneTask)
		{
			ChildScriptTask = sceneTask;
		}

		/// <summary>
		/// Returns true while the current wait should still hold the script. Reading it also clears
		/// a wait that has finished, so the getter has side effects, and Play reads it once more
		/// right after a step sets a wait.
		/// </summary>
		public bool IsPlayWait
		{
			get
			{
				if (ClearWait)
				{
					this.WaitStatus.Clear();
					ClearWait = false;
				}

				if (!IsInterruptHandler && BreakWait)
				{
					this.WaitStatus.Clear();
					BreakWait = false;
				}

				switch (this.WaitStatus.Status)
				{
					// Waits while any object is still running a motion. Skipping first ends every
					// motion, so under skip this wait clears on the same read.
					case WaitStatus.StatusType.Effect:
						if (this.KeySkipStatus.IsSkipping())
						{
							this.ObjectManager.TerminateMotion(null);
						}

						if (this.ObjectManager.IsExecMotion())
						{
							return true;
						}

						this.WaitStatus.Clear();
						break;
					// Pass consumes DeltaFrameCount. The wait holds until Pass reports that it is
					// done, or until skipping clears it at once.
					case WaitStatus.StatusType.WaitTime:
						if (this.KeySkipStatus.IsSkipping())
						{
							this.WaitStatus.Clear();
						}
						else if (this.WaitStatus.Pass(DeltaFrameCount))
						{
							this.WaitStatus.Clear();
						}
						else
						{
							return true;
						}

						break;
					// Holds while any listed object runs a motion, or while a listed sound is
					// still playing. Skipping ends the listed motions. When a sound object is
					// reached while skipping, the loop is left, so objects after it are not
					// checked and the wait clears.
					case WaitStatus.StatusType.Object:
						if (this.KeySkipStatus.IsSkipping())
						{
							this.ObjectManager.TerminateMotion(this.WaitStatus.objectList);
						}

						foreach (FeScriptObject obj in this.WaitStatus.objectList)
						{
							if (obj.IsExecMotion())
							{
								return true;
							}

							if (obj.objectType == FeScriptObject.ObjectType.SOUND)
							{
								if (this.KeySkipStatus.IsSkipping())
								{
									break;
								}

								if ((obj as FeScriptObjectSound).isPlay)
								{
									return true;
								}
							}
						}

						this.WaitStatus.Clear();
						break;
					// Holds for exactly one read. The read that sees Break clears it and returns
					// true, so Play stops for this call and the next call continues.
					case WaitStatus.StatusType.Break:
						this.WaitStatus.Clear();
						return true;
					// Holds until the button manager reports a left-pushed object, then clears.
					case WaitStatus.StatusType.Key:
						if (FesButtonManager.currentPushLObject == null)
						{
							return true;
						}
						else
						{
							this.WaitStatus.Clear();
							break;
						}

					default:
						break;
				}


				// No wait is active, so Play may run the next line.
				return false;
			}
		}

		/// <summary>
		/// Runs only the first time it is called. It jumps to block "START.0" and makes a
		/// zero-delta Play, so the first lines run at once without updating buttons, skip state or
		/// motions.
		/// </summary>
		public void Start()
		{
			if (!IsPlaying)
			{

				IsPlaying = true;
				JumpCurrentTag("START");
				Play(0f);
			}
		}

		/// <summary>
		/// Steps script lines until a wait holds, then advances motions and objects by deltaTime.
		/// Callers pass 0 to run lines without input or motion updates, as Start and CallHandler
		/// do.
		/// </summary>
		public void Play(float deltaTime, bool playSleep = false)
		{
			if (!IsPlaying)
			{
				return;
			}

			if (PausePlayer)
			{
				return;
			}

			if (!playSleep && IsSleepTask)
			{
				return;
			}

			// Example: when the timer is at frame 1500 and StartFrameCounter is 1200, _FRAME_
			// becomes 300.
			FrameCounter = SingletonMonoBehaviour<DalraDor>.Instance.FpsTimer.Frame - StartFrameCounter;
			DeltaFrameCount = deltaTime;
			// Button input and skip detection are refreshed only for a real frame. A zero-delta
			// Play reuses the state of the last real frame.
			if (deltaTime != 0)
			{
				FesButtonManager.Update();
				this.KeySkipStatus.CheckSkip();
			}

			if (LabelBlocks.IsEnd)
			{
				if (!PopCurrent() && !IsInterruptHandler)
				{
					LabelBlocks.Seek(0);
				}
			}

			// Runs before stepping, so lines read this frame's input, the child's exit code and
			// the frame count.
			SetupSystemValue();
			do
			{
				PlayOneMore = false;
				while (!IsPlayWait)
				{
					if (LabelBlocks.IsEnd)
					{
						if (!PopCurrent())
						{
							if (IsInterruptHandler)
							{
								break;
							}
							else
							{
								LabelBlocks.Seek(0);
							}

							break;
						}
					}

					// Cleared before each step so that only a flag set by this line's command
					// suppresses the step to the next line.
					DontStepLine = false;
					PlayStep();
					if (!DontStepLine)
					{
						LabelBlocks.StepLine(1);
					}

					// The step set a wait, so this pass ends. Reading IsPlayWait here applies its
					// clearing at once: a Break is consumed now, and a Key wait whose key is
					// already pushed clears, so the next Play call continues from the following
					// line.
					if (this.WaitStatus.Status != WaitStatus.StatusType.None)
					{
						_ = IsPlayWait;
						break;
					}
				}

				// Motions and object updates advance only with a nonzero delta, so nested
				// zero-delta handler runs never move them.
				if (deltaTime != 0)
				{
					PlayMotion(deltaTime);
					this.ObjectManager.Update(deltaTime);
				}
			} while (PlayOneMore);

			// Applied once per Play, after all steps, however many commands asked for it.
			// IsUpdateConfig makes Dispose save the change.
			if (IsUpdateSoundConfig)
			{
				SingletonMonoBehaviour<AudioManager>.Instance.ApplyConfigVolume();
				UpdateSoundConfig();
				IsUpdateConfig = true;
				IsUpdateSoundConfig = false;
			}

			// After every Play, the shared VariableData is left pointing at the global variable
			// set rather than this player's private set.
			SingletonClass<VariableData>.Instance.Data.SetVariable(SingletonClass<GlobalData>.Instance.globalVariableSet);
		}

		/// <summary>
		/// A blank or whitespace-only line does nothing, but Play still steps past it.
		/// </summary>
		public void PlayStep()
		{
			string line = LabelBlocks.GetLine();
			if (string.IsNullOrWhiteSpace(line))
			{
				return;
			}

			PlayCommand(line);
		}

		/// <summary>
		/// Splits the line on spaces and tabs. A known first word runs as a main command. A first
		/// word that names objects sends the rest of the line to the object command table. Any
		/// other line is evaluated whole as an expression, and its result is discarded.
		/// </summary>
		public void PlayCommand(string lineText)
		{
			string[] command = lineText.Split(SpritParamSeparator, StringSplitOptions.RemoveEmptyEntries);
			if (command.Length == 0)
			{
				return;
			}

			List<FeScriptObject> objList = null;

			if (FeScriptCommandTable<FeScriptMainCommand>.Instance.TryGetCommand(command[0]))
			{
				// The main command's returned status replaces the wait status outright. A main
				// command that returns None therefore also cancels any wait set earlier in this
				// pass.
				this.WaitStatus = FeScriptCommandTable<FeScriptMainCommand>.Instance.PlayCommand(this, command);
			}
			else if ((objList = FindObjects(command[0])) != null)
			{
				// A line holding only an object name has no command to run.
				if (command.Length > 1 && FeScriptCommandTable<FeScriptObjectCommand>.Instance.TryGetCommand(command[1]))
				{
					// The object word is dropped, so the object command sees its own name at index
					// 0 and its arguments after it. Its result is not stored as a wait.
					FeScriptCommandTable<FeScriptObjectCommand>.Instance.PlayCommand(this, objList, command.Skip(1).ToArray());
				}
			}
			else
			{
				string result;
				SingletonClass<VariableData>.Instance.CalcExpression(lineText, out result);
			}
		}

		/// <summary>
		/// Motions advance first. When the player is skipping, every motion is then ended on the
		/// same frame.
		/// </summary>
		private void PlayMotion(float deltaTime)
		{
			this.ObjectManager.PlayMotion(deltaTime);
			if (this.KeySkipStatus.IsSkipping())
			{
				this.ObjectManager.TerminateMotion(null);
			}
		}

		/// <summary>
		/// Block names carry a ".0" suffix, so tag "START" selects "START.0". When no such block
		/// exists, the read position stays where it is, but the call stack is still emptied and the
		/// wait still clears.
		/// </summary>
		public void JumpCurrentTag(string tag)
		{
			CallStack.Clear();
			ClearWait = true;
			string cur = tag + ".0";
			if (LabelBlocks.SetCurrentBlock(cur))
			{
				LabelBlocks.Seek(0);
				DontStepLine = true;
			}
		}

		/// <summary>
		/// A false condition seeks to the target that IfElseStateManager gives for the current
		/// line. A result of -1 means no target, so the next line runs normally. The condition is
		/// kept for SeekElse.
		/// </summary>
		public void SeekIf(bool condition)
		{
			IfElseCondition = condition;
			if (!condition)
			{
				string blockName = LabelBlocks.CurrentBlockName;
				int next = IfElseStateManager.GetNext(blockName, LabelBlocks.CurrentLine);
				if (next != -1)
				{
					LabelBlocks.Seek(next);
					DontStepLine = true;
				}
			}
		}

		private bool IfElseCondition = true;

		/// <summary>
		/// Reached after an if. A taken if-branch seeks past the else part, and the return value
		/// says whether that seek happened. The stored condition is reset to true in every case, so
		/// a following else acts as if the if were taken.
		/// </summary>
		public bool SeekElse()
		{
			bool result = false;
			if (IfElseCondition)
			{
				string blockName = LabelBlocks.CurrentBlockName;
				int next = IfElseStateManager.GetNext(blockName, LabelBlocks.CurrentLine);
				if (next != -1)
				{
					LabelBlocks.Seek(next);
					result = true;
					DontStepLine = true;
				}
			}

			IfElseCondition = true;
			return result;
		}

		public void ResetIfElseCondition()
		{
			IfElseCondition = true;
		}

		/// <summary>
		/// With step true, the stored position is the line after the current one, so a return
		/// resumes past the calling line. With step false, the stored position is the current line
		/// itself.
		/// </summary>
		public void PushCurrent(bool step)
		{
			if (step)
			{
				LabelBlocks.StepLine(1);
			}

			if (IsInterruptHandler)
			{
				HandlerStack.Push(LabelBlocks.ExportCurrent());
			}
			else
			{
				CallStack.Push(LabelBlocks.ExportCurrent());
			}
		}

		/// <summary>
		/// The return values differ by mode. Outside a handler, true means a position was restored.
		/// In a handler, true means frames still remain after the pop. Example: with one handler
		/// frame, the frame is restored and false is returned.
		/// </summary>
		public bool PopCurrent()
		{
			LabelBlocks.CurrentStock cur;
			if (IsInterruptHandler)
			{
				if (HandlerStack.Count == 0)
				{
					return false;
				}

				cur = HandlerStack.Pop();
				LabelBlocks.ImportCurrent(cur);
				return HandlerStack.Count > 0;
			}

			if (CallStack.Count == 0)
			{
				return false;
			}

			cur = CallStack.Pop();
			LabelBlocks.ImportCurrent(cur);
			return true;
		}

		/// <summary>
		/// A wait active before the call is set aside and put back afterwards, so calling does not
		/// cancel it. Parameters go into private variables from index 0 up: {5, 7} sets variable 0
		/// to 5 and variable 1 to 7. They are written even when the tag is missing.
		/// </summary>
		public void CallTag(string tag, int[] param = null)
		{
			WaitStatus backup = this.WaitStatus.Backup();
			this.WaitStatus.Clear();

			PushCurrent(true);
			if (param != null)
			{
				for (int i = 0; i < param.Length; ++i)
				{
					SetPrivateVariable(i, param[i]);
				}
			}

			// A missing block pops the position that was just pushed, so execution stays in the
			// caller.
			if (!LabelBlocks.SetCurrentBlock(tag + ".0"))
			{
				PopCurrent();
			}
			else
			{
				LabelBlocks.Seek(0);
				DontStepLine = true;
			}

			if (backup.Status != WaitStatus.StatusType.None)
			{
				this.WaitStatus.Restore(backup);
			}
		}

		/// <summary>
		/// PopCurrent restores the saved position, which already points past the calling line.
		/// DontStepLine keeps Play from stepping over that line.
		/// </summary>
		public void BreakTag()
		{
			//現在の呼び出し位置の情報を捨てる
			PopCurrent();
			DontStepLine = true;
		}

		/// <summary>
		/// Runs a handler block at once, through a nested zero-delta Play, until it ends or reaches
		/// a wait. A missing block returns without touching any state. The variable set, the wait
		/// status and the default value are saved before the handler runs and restored after it.
		/// </summary>
		public void CallHandler(string tag, FeScriptObject atObj = null, int atNum = 0, int[] param = null, bool allowAutoLabel = false)
		{
			//ハンドラを探す
			string tagname = tag + ".0";
			if (LabelBlocks.GetBlockText(tagname) == null)
			{
				return;
			}

			WaitStatus backup = this.WaitStatus.Backup();
			this.WaitStatus.Clear();
			// SetupSystemValue and the nested Play switch the current variable set, so the
			// caller's set is saved here and restored after the handler.
			VariableSet current = SingletonClass<VariableData>.Instance.Data.GetVariable();
			SetupSystemValue();

			// Set before PushCurrent, so the return position goes to HandlerStack and CallStack is
			// left untouched.
			IsInterruptHandler = true;
			PushCurrent(false);
			if (!LabelBlocks.SetCurrentBlock(tagname))
			{
				PopCurrent();
			}
			else
			{
				LabelBlocks.Seek(0);
				DontStepLine = true;

				// Lets the handler's lines name this object as "@".
				CurrentAtObject = atObj;

				//マルチアロー値の退避と復旧（マルチアロー内でハンドラ呼出対策）
				ValueBase defaultValue = SingletonClass<VariableData>.Instance.Data.DefaultValue;
				// The handler sees atNum as the default value. The caller's default is read back
				// as an int and restored afterwards.
				SingletonClass<VariableData>.Instance.Data.SetDefault(atNum);

				if (param != null)
				{
					for (int i = 0; i < param.Length; ++i)
					{
						SetPrivateVariable(i, param[i]);
					}
				}

				// Zero delta keeps input, skip state and motions as they are. allowAutoLabel is
				// passed as playSleep, so the handler runs even while this task sleeps.
				Play(0, allowAutoLabel);
				CurrentAtObject = null;
				DontStepLine = false;

				//マルチアロー値の退避と復旧（マルチアロー内でハンドラ呼出対策）
				if (defaultValue != null)
				{
					defaultValue.GetInt(out int defaultValueBackup);
					SingletonClass<VariableData>.Instance.Data.SetDefault(defaultValueBackup);
				}
			}

			
			SingletonClass<VariableData>.Instance.Data.SetVariable(current);
			if (backup.Status != WaitStatus.StatusType.None)
			{
				this.WaitStatus.Restore(backup);
			}
			// A handler that stopped on a wait left its frames; popping them returns to the
			// script's position, and the next handler starts with an empty stack.
			while (PopCurrent()) { }
			// Leaving handler mode restores normal end-of-block handling for the main script.
			IsInterruptHandler = false;
			HandlerStack.Clear();
		}

		/// <summary>
		/// True only while a handler called with an object is running. A handler called without an
		/// object gives false.
		/// </summary>
		public bool InHandler()
		{
			return CurrentAtObject != null;
		}

		//オブジェクトの生成（pexec
		private void CreateObject()
		{
			// Reads DEFINE.0, DEFINE.1 and so on until a number has no block, so a gap ends the
			// scan. Each line with at least two words creates an object from its first two words,
			// and shorter lines are passed over.
			int index = 0;
			while (LabelBlocks.SetCurrentBlock(string.Format("DEFINE.{0}", index)))
			{
				LabelBlocks.Seek(0);
				do
				{
					string line = LabelBlocks.GetLine();
					if (line == null)
					{
						break;
					}

					string[] param = line.Split(SpritParamSeparator, StringSplitOptions.RemoveEmptyEntries);
					if (param.Length >= 2)
					{
						this.ObjectManager.CreateObject(param[0], param[1]);
					}
				} while (LabelBlocks.StepLine(1));

				index++;
			}
		}

		// obj,[0,1,2,3] または @ で取得する
		public List<FeScriptObject> FindObjects(string param)
		{
			// Returns null when the word names no objects, so PlayCommand falls through to the
			// expression branch. "@" gives the handler's object, or null outside a handler.
			List<FeScriptObject> objList = null;
			if (param == "@")
			{
				//ハンドラ実行中だったら
				if (CurrentAtObject != null)
				{
					objList = new List<FeScriptObject>();
					objList.Add(CurrentAtObject);
				}
			}
			else
			{
				// Example: "btn[1,2]" splits into "btn" and "1,2". Each index is evaluated as an
				// expression and the object at that index is added, in order. An index that
				// evaluates to -1 is skipped. "btn" alone returns all objects of that name.
				string[] obj = param.Split(SpritObjectSeparator, StringSplitOptions.RemoveEmptyEntries);
				if (obj.Length == 0)
				{
					return null;
				}

				// A name with no positive dimension is not an object.
				int dem = this.ObjectManager.GetDimention(obj[0]);
				if (dem <= 0)
				{
					return null;
				}

				if (obj.Length == 1)
				{
					objList = this.ObjectManager.GetObjects(obj[0]);
				}
				else
				{
					string[] multiIndex = obj[1].Split(',');
					objList = new List<FeScriptObject>();
					string result;
					foreach (string i in multiIndex)
					{
						SingletonClass<VariableData>.Instance.CalcExpression(i, out result);
						dem = -1;
						SingletonClass<VariableData>.Instance.ResultValue.GetInt(out int index);
						if (index != -1)
						{
							FeScriptObject scriptObject = this.ObjectManager.GetObject(obj[0], index);
							objList.Add(scriptObject);
						}
					}
				}
			}

			return objList;
		}

		/// <summary>
		/// Holds file names before language conversion, so ReloadPreload can convert and load them
		/// again after the language changes.
		/// </summary>
		private HashSet<string> PreloadList = new HashSet<string>();

		//キャッシの初期化
		private void InitializeCache()
		{
			// The boost is on only while the PRELOAD blocks are loaded.
			SystemResource.Instance.SetBoost();
			int index = 0;
			while (LabelBlocks.SetCurrentBlock(string.Format("PRELOAD.{0}", index)))
			{
				LabelBlocks.Seek(0);
				do
				{
					string[] param = GetCurrentLine();
					if (param == null)
					{
						break;
					}

					if (param.Length >= 1)
					{
						AddPreload(param[0]);
					}
				} while (LabelBlocks.StepLine(1));

				index++;
			}

			SystemResource.Instance.ResetBoost();
		}

		//プリロードリストの登録
		public void AddPreload(string file)
		{
			// The unconverted name is remembered, and the converted name is the one loaded, with
			// this player as owner.
			if (!PreloadList.Contains(file))
			{
				PreloadList.Add(file);
			}

			file = SingletonClass<LocalizePathManager>.Instance.ConvertFileName(file);
			this.ImageFileManager.ReadAtxImage(this, file);
		}

		//プリロードをリロード
		private void ReloadPreload()
		{
			foreach (string file in PreloadList)
			{
				AddPreload(file);
			}
		}

		//オブジェクトの初期化
		private void InitializeObject()
		{
			// Each OBJECT block's attribute supplies a header statement before its lines are
			// applied. Every line with at least two words passes its first word and the rest as
			// parameters. ObjectManager.InitializeObject runs once, after all blocks.
			int index = 0;
			// A block that has no AttributeFeScript (as read back from the binary form, which keeps
			// no attribute) is passed over.
			while (LabelBlocks.SetCurrentBlock(string.Format("OBJECT.{0}", index)))
			{
				Script.LabelBlocks.Block block = LabelBlocks.CurrentBlock;
				if (block != null)
				{
					Script.AttributeFeScript parent = block.Attribute as Script.AttributeFeScript;
					if (parent != null)
					{
						this.ObjectManager.SetInitializeObjectHead(parent.fixStatement);
						LabelBlocks.Seek(0);
						do
						{
							string[] param = GetCurrentLine();
							if (param == null)
							{
								break;
							}

							if (param.Length >= 2)
							{
								this.ObjectManager.SetInitializeParam(param[0], param.Skip(1).ToArray());
							}
						} while (LabelBlocks.StepLine(1));
					}
				}
				index++;
			}

			this.ObjectManager.InitializeObject();
		}

		//ブロック情報の取得
		private void GetKeyBlock()
		{
			// A line reads as "index level area". Example: "3 1,2 10,20,100,50" calls
			// SetKeyBlock(3, 1, 2, 10, 20, 100, 50). Missing values stay 0, so "3 1 10,20" gives
			// level {1, 0} and area {10, 20, 0, 0}. A non-numeric value makes int.Parse throw.
			int index = 0;
			while (LabelBlocks.SetCurrentBlock(string.Format("KEYBLOCK.{0}", index)))
			{
				LabelBlocks.Seek(0);
				do
				{
					string[] param = GetCurrentLine();
					if (param == null)
					{
						break;
					}

					if (param.Length >= 3)
					{
						int keyIndex = int.Parse(param[0]);
						int[] level = new int[2];
						GetKeyBlockParam(ref level, param[1]);
						int[] area = new int[4];
						GetKeyBlockParam(ref area, param[2]);
						FesButtonManager.SetKeyBlock(keyIndex, level[0], level[1], area[0], area[1], area[2], area[3]);
					}
				} while (LabelBlocks.StepLine(1));

				index++;
			}
		}

		//現在行を分割して取得する
		private string[] GetCurrentLine()
		{
			// Returns null at the end of the block, which ends the reading loops above.
			string line = LabelBlocks.GetLine();
			if (line == null)
			{
				return null;
			}

			return line.Split(SpritParamSeparator, StringSplitOptions.RemoveEmptyEntries);
		}

		//キーブロック行の解析
		private void GetKeyBlockParam(ref int[] keyBlockParam, string param)
		{
			// Values beyond the array's length are ignored.
			string[] parameters = param.Split(',');
			for (int i = 0; i < keyBlockParam.Length && i < parameters.Length; ++i)
			{
				keyBlockParam[i] = int.Parse(parameters[i]);
			}
		}

		//Vramの情報を初期化する
		private void InitializeVram(SystemData.ReferenceVram vram)
		{
			// The System choice draws to the system VRAM. Every other value uses the current VRAM.
			ReferenceVram = vram;
			if (vram == SystemData.ReferenceVram.System)
			{
				CurrentVram = SingletonMonoBehaviour<DalraDor>.Instance.SystemData.SystemVram;
			}
			else
			{
				CurrentVram = SingletonMonoBehaviour<DalraDor>.Instance.SystemData.CurrentVram;
			}
		}

		//イメージを取得する
		public AtxImage GetImage(string filename)
		{
			// Loads with this player as owner, so Dispose releases it. SearchImage only looks the
			// image up, without registering an owner.
			return this.ImageFileManager.ReadAtxImage(this, ConvertLang(filename));
		}

		//指定イメージが存在するか取得する
		public AtxImage SearchImage(string filename)
		{
			return this.ImageFileManager.GetAtxImage(ConvertLang(filename));
		}

		//イメージを削除する
		public void ReleaseImage(string filename)
		{
			this.ImageFileManager.ReleaseAtxImage(ConvertLang(filename));
		}

		//イメージの座標を取得する
		public Vector2 GetImagePos(string filename, int imageID, bool applySystemCorrection = false)
		{
			// Returns Vector2.zero when the image or the block is missing, which cannot be told
			// apart from a real offset of zero.
			AtxImage image = GetImage(filename);
			if (image != null)
			{
				LayoutInfo.BlockInfo block = image.GetBlockInfo(ConvertLang(filename), imageID);
				if (block != null)
				{
					Vector2 result = new Vector2(block.offsetX, block.offsetY);
					//スケール補正等を適用して取得
					if (applySystemCorrection)
					{
						result = ApplyScaleSetting(result);
					}
					return result;
				}
			}

			return Vector2.zero;
		}

		//イメージの大きさを取得する
		public Vector2 GetImageSize(string filename, int imageID, bool applySystemCorrection = false)
		{
			AtxImage image = GetImage(filename);
			if (image != null)
			{
				LayoutInfo.BlockInfo block = image.GetBlockInfo(ConvertLang(filename), imageID);
				if (block != null)
				{
					Vector2 result = new Vector2(block.width, block.height);
					//スケール補正等を適用して取得
					if (applySystemCorrection)
					{
						result = ApplyScaleSetting(result);
					}
					return result;
				}
			}

			return Vector2.zero;
		}

		//左上表示の座標変換
		public Vector2 ToLeftTopMap(Vector2 sourcePosition)
		{
			//Y座標は反転
			sourcePosition.y = -sourcePosition.y;

			// Only y is negated: (10, 20) becomes (10, -20).
			return sourcePosition;
		}

		//中央表示の座標変換（左下が原点）
		public Vector2 ToCenterMap(Vector2 sourcePosition)
		{
			// Example: with a 1280x720 resolution, (640, 360) maps to (0, 0), and (0, 0) maps to
			// (-640, 360) after the y flip.
			sourcePosition -= SingletonClass<SystemData>.Instance.ScreenResolution * 0.5f;
			//Y座標は反転
			sourcePosition.y = -sourcePosition.y;

			return sourcePosition;
		}

		//ゲームフレーム数のリセット
		public void ResetFrameCounter()
		{
			// Publishes 0 at once, so lines read later in the same Play see the reset before the
			// next SetupSystemValue.
			FrameCounter = 0;
			StartFrameCounter = SingletonMonoBehaviour<DalraDor>.Instance.FpsTimer.Frame;
			PrivateVariableSet.IntVariable.SetValue("_FRAME_", (int)FrameCounter, true);
		}

		//メッセージボックス表示
		public void MessageBox(int variableNo, int type, string title, string message)
		{
			// シーンの AddOn/MessageBoxDialog を開き、閉じるまでスクリプトを止めて答え（OK 0 / Cancel 1）をプライベート変数へ
			AddOnGameObject dialog = GameObject.Find("AddOn")?.transform.Find("MessageBoxDialog")?.GetComponent<AddOnGameObject>();
			// Without the dialog, nothing waits and the variable keeps its old value.
			if (dialog == null)
			{
				return;
			}
			// A null title or message is dropped, so the dialog then gets one string instead of
			// two.
			dialog.Initialize(new string[] { title, message }.Where(s => s != null).ToArray());
			// この行で止め（Break）、答えが出るまで Play しない
			WaitStatus = new WaitStatus(WaitStatus.StatusType.Break);
			Pause(true);
			// The coroutine runs on the DalraDor MonoBehaviour, so it keeps polling while this
			// player is paused.
			SingletonMonoBehaviour<DalraDor>.Instance.StartCoroutine(WaitMessageBox(dialog, variableNo));
		}

		/// <summary>
		/// Polls once per frame until the exit code leaves -1. It then writes the code into the
		/// private variable and unpauses, and Play goes on past the Break.
		/// </summary>
		private System.Collections.IEnumerator WaitMessageBox(AddOnGameObject dialog, int variableNo)
		{
			while (dialog.GetExitCode() == -1)
			{
				yield return null;
			}
			SetPrivateVariable(variableNo, dialog.GetExitCode());
			Pause(false);
		}

		//プライベート変数
		private void CreatePrivateVariable(VariableSet variableSet)
		{
			// Keeps the task's own set and zeroes int slots 0 to 511.
			PrivateVariableSet = variableSet;
			for (int i = 0; i < 512; ++i)
			{
				PrivateVariableSet.IntVariable[i] = 0;
			}
		}

		//システム値の更新
		private void SetupSystemValue()
		{
			// Makes the private set current, with the global set as its parent, before the system
			// values are written.
			PrivateVariableSet.SetParent(SingletonClass<GlobalData>.Instance.globalVariableSet);
			SingletonClass<VariableData>.Instance.Data.SetVariable(PrivateVariableSet);
			SingletonClass<VariableData>.Instance.Data.SetVariableFormatChars(global::Value.VariableFormatChar.GetFesList());
			//子プロ状態
			int childExitCode = 0 - 1;
			if (ChildScriptTask != null)
			{
				childExitCode = ChildScriptTask.ExitCode;
			}
			else if (ChildGameObject != null)
			{
				childExitCode = ChildGameObject.GetExitCode();
			}
			else if (UIScript != null)
			{
				LuaContainerUI lua = UIScript as LuaContainerUI;
				if (lua != null && lua.Task != null)
				{
					childExitCode = lua.Task.ExitCode;
				}
			}

			PrivateVariableSet.IntVariable.SetValue("_EXITCODE_", childExitCode, true);
			// Runs on every call where the child reports a code, so the cursor is restored and the
			// parent Cs2Player checks its tasks until the child is cleared.
			if (childExitCode != -1)
			{
				FesButtonManager.RestoreCursor();
				Cs2Player player = SearchCs2Player();
				if (player != null)
				{
					player.CheckActiveTask();
				}
			}

			PrivateVariableSet.IntVariable.SetValue("_ACTIVE_", IsActiveChildScript() ? 1 : 0, true);
			//マウス座標
			Vector2 mousePos = SingletonMonoBehaviour<Cs2InputManager>.Instance.GetMousePos();
			// No mouse position reports int.MinValue for both coordinates.
			if (mousePos == SingletonMonoBehaviour<Cs2InputManager>.Instance.emptyMousePosition)
			{
				int emptyValue = int.MinValue;
				PrivateVariableSet.IntVariable.SetValue("_MOUSE_X_", emptyValue, true);
				PrivateVariableSet.IntVariable.SetValue("_MOUSE_Y_", emptyValue, true);
			}
			else
			{
				PrivateVariableSet.IntVariable.SetValue("_MOUSE_X_", (int)mousePos.x, true);
				PrivateVariableSet.IntVariable.SetValue("_MOUSE_Y_", (int)mousePos.y, true);
			}

			//左スティック値
			Vector2 locTilt = SingletonMonoBehaviour<Cs2InputManager>.Instance.GetStickTilt(InputTable.KEY.LeftStick);
			// The tilt is scaled by 100 and truncated: 0.757 becomes 75, and -0.5 becomes -50.
			PrivateVariableSet.IntVariable.SetValue("_LSTICK_X_", (int)(locTilt.x * 100), true);
			PrivateVariableSet.IntVariable.SetValue("_LSTICK_Y_", (int)(locTilt.y * 100), true);

			//矢印倒し具合
			Vector2 arrTilt = SingletonMonoBehaviour<Cs2InputManager>.Instance.GetArrowTilt();
			PrivateVariableSet.IntVariable.SetValue("_ARROW_X_", (int)arrTilt.x, true);
			PrivateVariableSet.IntVariable.SetValue("_ARROW_Y_", (int)arrTilt.y, true);
			//クリック
			if (FesButtonManager.IsActivateTaskOrEmpty())
			{
				// The object ID is reported only on the call where the pushed object changes, and
				// the next call reports 0. The background button reports -1. When the input check
				// here fails, all click and scroll variables keep their old values.
				if (ClickLObject != FesButtonManager.currentPushLObject)
				{
					if (FesButtonManager.currentPushLObject == null)
					{
						PrivateVariableSet.IntVariable.SetValue("_CLICK_L_", 0, true);
					}
					else
					{
						int objectID = FesButtonManager.currentPushLObject.objectID;
						if (FesButtonManager.currentPushLObject.objectType == FeScriptObject.ObjectType._BGBUTTON_)
						{
							objectID = -1;
						}

						PrivateVariableSet.IntVariable.SetValue("_CLICK_L_", objectID, true);
					}

					ClickLObject = FesButtonManager.currentPushLObject;
				}
				else
				{
					PrivateVariableSet.IntVariable.SetValue("_CLICK_L_", 0, true);
				}

				// Reported when the cancel state turns on: the right-pushed object's ID, or -1
				// when there is none. The release reports 0.
				if (ClickCancel != FesButtonManager.pushCancel)
				{
					if (!FesButtonManager.pushCancel)
					{
						PrivateVariableSet.IntVariable.SetValue("_CLICK_R_", 0, true);
					}
					else
					{
						int objectID = -1;
						if (FesButtonManager.currentPushRObject != null)
						{
							objectID = FesButtonManager.currentPushRObject.objectID;
						}
						PrivateVariableSet.IntVariable.SetValue("_CLICK_R_", objectID, true);
					}

					ClickRObject = FesButtonManager.currentPushRObject;
					ClickCancel = FesButtonManager.pushCancel;
				}
				else
				{
					PrivateVariableSet.IntVariable.SetValue("_CLICK_R_", 0, true);
				}
				//ホイール
				if (FesButtonManager.IsScrollUp())
				{
					PrivateVariableSet.IntVariable.SetValue("_SCRL_U_", 1, true);
				}
				else
				{
					PrivateVariableSet.IntVariable.SetValue("_SCRL_U_", 0, true);
				}

				if (FesButtonManager.IsScrollDown())
				{
					PrivateVariableSet.IntVariable.SetValue("_SCRL_D_", 1, true);
				}
				else
				{
					PrivateVariableSet.IntVariable.SetValue("_SCRL_D_", 0, true);
				}
			}

			//ゲームフレーム数の更新
			PrivateVariableSet.IntVariable.SetValue("_FRAME_", (int)FrameCounter, true);
		}

		//---------------------------------------
		public bool BoolChildFeScript(string script, int[] initParam)
		{
			// A child's background button gets this player's priority plus 100. With no background
			// button here, the default of 1000 gives 1100. Only a TaskFeScript child is
			// initialized and started here.
			if (ChildScriptTask != null)
			{
				return false;
			}

			ChildScriptTask = ModuleFeScript.FeScript.LoadScript(script, initParam);
			if (ChildScriptTask != null)
			{
				TaskFeScript feScript = ChildScriptTask as TaskFeScript;
				if (feScript != null)
				{
					feScript.fesPlayer.Initialize(ReferenceVram, GetBGButtonPriority() + 100);
					feScript.fesPlayer.Start();
				}
			}
			else
			{
				SingletonMonoBehaviour<DalraDor>.Instance.Develop.WriteLine("execfesエラー : " + script, LogMessageType.Warning);
				return false;
			}

			SetupSystemValue();
			return true;
		}

		/// <summary>
		/// Refuses while a UI child exists. A failed load logs a warning and returns false.
		/// </summary>
		public bool BoolChildScript(string type, string script, int[] initParam)
		{
			if (UIScript != null)
			{
				return false;
			}

			UIScript = SingletonClass<ScriptManager>.Instance.LoadUI(type, script);
			if (UIScript == null)
			{
				SingletonMonoBehaviour<DalraDor>.Instance.Develop.WriteLine("execfesエラー : " + script, LogMessageType.Warning);
				return false;
			}

			SetupSystemValue();
			return true;
		}

		//---------------------------------------
		//子プロ破棄
		public void ExitChildTask()
		{
			// ChildGameObject is not ended here. Only ExitChildAddOnTask ends it.
			ExitChildFesTask();
			ExitChildKcsTask();
			ExitChildScript();
		}

		//子プロ破棄
		public void ExitChildFesTask()
		{
			// Clears the field only when the child is a TaskFeScript. Other task types are left
			// for ExitChildKcsTask.
			if (ChildScriptTask != null)
			{
				TaskFeScript feScript = ChildScriptTask as TaskFeScript;
				if (feScript != null)
				{
					feScript.EndTask();
					ChildScriptTask = null;
					PrivateVariableSet.IntVariable.SetValue("_EXITCODE_", -1, true);
				}
			}
		}

		//プロ破棄
		public void ExitChildKcsTask()
		{
			if (ChildScriptTask != null)
			{
				// The scene's player is quit and disposed before the field is cleared. Resetting
				// _EXITCODE_ to -1 makes the script stop seeing the old code.
				TaskCs2Scene task = ChildScriptTask as TaskCs2Scene;
				if (task != null)
				{
					Cs2Player player = task.GetPlayer();
					if (player != null)
					{
						player.Quit();
						player.Dispose();
					}

					ChildScriptTask = null;
					PrivateVariableSet.IntVariable.SetValue("_EXITCODE_", -1, true);
				}
			}
		}

		//アドオンタスク
		public void ExitChildAddOnTask()
		{
			if (ChildGameObject != null)
			{
				ChildGameObject.Exit();
				ChildGameObject = null;
				PrivateVariableSet.IntVariable.SetValue("_EXITCODE_", -1, true);
			}
		}

		//スクリプトプロ
		public void ExitChildScript()
		{
			// An active UI child is removed from its manager and disposed, and _EXITCODE_ goes
			// back to -1.
			if (UIScript != null)
			{
				// Closed as the UI's own exit does, so a later execscript loads it again
				UIScript.Manager.RemoveContainer(UIScript);
				UIScript.Dispose();
				UIScript = null;
				PrivateVariableSet.IntVariable.SetValue("_EXITCODE_", -1, true);
			}
		}

		/// <summary>
		/// False whenever no UI child exists.
		/// </summary>
		public bool IsActiveChildScript()
		{
			if (UIScript == null)
			{
				return false;
			}

			return UIScript.IsActive;
		}

		//入力値の後処理
		public void ClearClickVariable()
		{
			// Resets all four input variables to 0 at once, without waiting for the next
			// SetupSystemValue.
			PrivateVariableSet.IntVariable.SetValue("_CLICK_L_", 0, true);
			PrivateVariableSet.IntVariable.SetValue("_CLICK_R_", 0, true);
			PrivateVariableSet.IntVariable.SetValue("_SCRL_U_", 0, true);
			PrivateVariableSet.IntVariable.SetValue("_SCRL_D_", 0, true);
		}

		//子プロ用の変数
		public void SetInitializeVariable(int[] initParam)
		{
			// Writes slots 0 onward directly into the private set, without switching the current
			// variable set.
			for (int i = 0; i < initParam.Length; ++i)
			{
				PrivateVariableSet.IntVariable.SetValue(i, initParam[i]);
			}
		}

		//インスタンス破棄用の参照画像テーブル
		public void AddReferenceGraphic(CsGraphic referenceImage)
		{
			// Graphics are keyed by referenceId. A second graphic with an ID already held is
			// ignored.
			if (!ReferenceGraphic.ContainsKey(referenceImage.referenceId))
			{
				CsGraphicAtrasTexture atras = referenceImage as CsGraphicAtrasTexture;
				if (atras != null)
				{
					atras.SetStencil(10);
				}

				ReferenceGraphic.Add(referenceImage.referenceId, referenceImage);
			}
		}

		public void ClearReferenceGraphic()
		{
			ReferenceGraphic.Clear();
		}

		/// <summary>
		/// Only removes the table entry. The graphic itself is not released here.
		/// </summary>
		public void ReleaseReferenceGraphic(int referenceID)
		{
			if (ReferenceGraphic.ContainsKey(referenceID))
			{
				ReferenceGraphic.Remove(referenceID);
			}
		}

		public CsGraphic GetReferenceGraphic(int referenceID)
		{
			if (ReferenceGraphic.ContainsKey(referenceID))
			{
				return ReferenceGraphic[referenceID];
			}

			return null;
		}

		//グローバル変数アクセス
		public int GetGlobalVariable(int veriableNo)
		{
			// Goes through the parent of whichever set is current in VariableData. Inside Play,
			// SetupSystemValue makes that parent the global set.
			return SingletonClass<VariableData>.Instance.Data.IntVariable.ParentVariable[veriableNo];
		}

		public void SetGlobalVariable(int variableNo, int val)
		{
			SingletonClass<VariableData>.Instance.Data.IntVariable.ParentVariable[variableNo] = val;
		}

		//ローカル変数
		public int GetPrivateVariable(int privateNo)
		{
			// Switches the current set to the private set only for the indexed read, then restores
			// the previous set. The format characters stay set to the Fes list afterwards.
			VariableSet backup = SingletonClass<VariableData>.Instance.Data.GetVariable();

			SingletonClass<VariableData>.Instance.Data.SetVariable(PrivateVariableSet);
			SingletonClass<VariableData>.Instance.Data.SetVariableFormatChars(global::Value.VariableFormatChar.GetFesList());
			int value = SingletonClass<VariableData>.Instance.Data.IntVariable[privateNo];

			SingletonClass<VariableData>.Instance.Data.SetVariable(backup);
			return value;
		}

		public void SetPrivateVariable(int privateNo, int val)
		{
			VariableSet backup = SingletonClass<VariableData>.Instance.Data.GetVariable();

			SingletonClass<VariableData>.Instance.Data.SetVariable(PrivateVariableSet);
			SingletonClass<VariableData>.Instance.Data.SetVariableFormatChars(global::Value.VariableFormatChar.GetFesList());
			SingletonClass<VariableData>.Instance.Data.IntVariable[privateNo] = val;

			SingletonClass<VariableData>.Instance.Data.SetVariable(backup);
		}

		//強制停止
		public void Pause(bool pause)
		{
			PausePlayer = pause;
		}

		//コンフィグ更新
		public void UpdateConfig()
		{
			IsUpdateConfig = true;
			this.ObjectManager.UpdateConfig();
		}

		//コンフィグ更新
		public void UpdateSoundConfig()
		{
			// Walks up the parent chain through TaskFeScript parents only, so the walk stops at
			// the first parent of any other type.
			this.ObjectManager.UpdateSoundConfig();
			ScriptTask parent = MyScriptTask.ParentScriptTask;
			if (parent != null)
			{
				TaskFeScript feScript = parent as TaskFeScript;
				if (feScript != null)
				{
					feScript.fesPlayer.UpdateSoundConfig();
				}
			}
		}

		//言語切替
		public void ChangeLanguage()
		{
			// Preloads are reloaded under the new language first. The child and the objects
			// follow, and last the CHANGELANGUAGE handler runs, which also runs while this task
			// sleeps.
			ReloadPreload();
			ChildScriptTask?.ChangeLanguage();
			this.ObjectManager.ChangeLanguage();
			CallHandler("CHANGELANGUAGE", null, 0, null, true);
		}

		//BGボタンのプライオリティを取得する
		public int GetBGButtonPriority()
		{
			// 1000 is returned when there is no background button or it is not a
			// FeScriptObjectBgButton.
			int priority = 1000;
			FeScriptObject obj = this.ObjectManager.GetObject(NameBackGroundButton, 0);
			if (obj != null)
			{
				FeScriptObjectBgButton button = obj as FeScriptObjectBgButton;
				if (button != null)
				{
					priority = (int)button.Priority;
				}
			}

			return priority;
		}

		//BGボタンのプライオリティを設定する
		public void SetBGButtonPriority(int priority)
		{
			FeScriptObject obj = this.ObjectManager.GetObject(NameBackGroundButton, 0);
			if (obj != null)
			{
				FeScriptObjectBgButton button = obj as FeScriptObjectBgButton;
				if (button != null)
				{
					button.ChangePriority(priority);
				}
			}
		}

		public void Sleep()
		{
			if (this.ObjectManager != null)
			{
				this.ObjectManager.Sleep();
			}

			// Play skips this task while the flag is set, except for handler runs that pass
			// playSleep.
			IsSleepTask = true;
		}

		public void Resume()
		{
			if (this.ObjectManager != null)
			{
				this.ObjectManager.Resume();
			}

			IsSleepTask = false;
		}

		public Cs2Player SearchCs2Player()
		{
			// Only the direct parent is checked, so a Cs2 scene further up the chain is not found.
			ScriptTask parent = MyScriptTask.ParentScriptTask;
			if (parent != null)
			{
				TaskCs2Scene cs2 = parent as TaskCs2Scene;
				if (cs2 != null)
				{
					return cs2.GetPlayer();
				}
			}

			return null;
		}

		public bool PermissionMenu()
		{
			Cs2Player player = SearchCs2Player();
			if (player != null)
			{
				return player.IsEnableMenu();
			}

			// False when no Cs2 player is found. IsCs2ModeSkip and IsCs2ModeAuto below give false
			// in the same case.
			return false;
		}

		public bool IsCs2ModeSkip()
		{
			Cs2Player player = SearchCs2Player();
			if (player != null)
			{
				return player.IsModeSkip();
			}

			return false;
		}

		public bool IsCs2ModeAuto()
		{
			Cs2Player player = SearchCs2Player();
			if (player != null)
			{
				return player.IsModeAuto();
			}

			return false;
		}

		//@check マクロが含まれているか
		public bool IsLangMacroInclude(string file)
		{
			return SingletonClass<ConfigData>.Instance.Language.IsMacroInclude(file);
		}

		//@conv 言語コンバート
		public string ConvertLang(string src)
		{
			// The language conversion is applied first, and the localized path conversion after
			// it.
			string dst = SingletonClass<ConfigData>.Instance.Language.Convert(src);
			dst = SingletonClass<LocalizePathManager>.Instance.ConvertPath(dst);
			return dst;
		}

		//シフト設定適応
		public Vector2 ApplyPositionShiftSetting(Vector2 pos)
		{
			// x is shifted forward and y backward. Example: a shift of (10, 20) maps (100, 100) to
			// (110, 80). RestorePositionShiftSetting undoes it.
			SystemSetting sys = SingletonClass<ConfigData>.Instance.SystemSetting;
			pos.x += sys.FesScreenPositionShift[0];
			pos.y -= sys.FesScreenPositionShift[1];
			return pos;
		}

		//シフト設定逆適応
		public Vector2 RestorePositionShiftSetting(Vector2 pos)
		{
			SystemSetting sys = SingletonClass<ConfigData>.Instance.SystemSetting;
			pos.x -= sys.FesScreenPositionShift[0];
			pos.y += sys.FesScreenPositionShift[1];
			return pos;
		}

		//スケール設定適応
		public Vector2 ApplyScaleSetting(Vector2 pos)
		{
			SystemSetting sys = SingletonClass<ConfigData>.Instance.SystemSetting;
			// Scales both axes by the same factor, so a scale of 1.5 turns (100, 40) into (150,
			// 60).
			pos.x *= sys.FesScreenScale;
			pos.y *= sys.FesScreenScale;
			return pos;
		}

		//スケール設定逆適応
		public Vector2 RestoreScaleSetting(Vector2 pos)
		{
			SystemSetting sys = SingletonClass<ConfigData>.Instance.SystemSetting;
			pos.x /= sys.FesScreenScale;
			pos.y /= sys.FesScreenScale;
			return pos;
		}

		//シフトとスケール設定適応
		public Vector2 ApplyPositionShiftAndScaleSetting(Vector2 pos)
		{
			// Scale comes first, then shift. Example: scale 2 and shift (10, 20) map (100, 100) to
			// (200, 200), then to (210, 180). The restore method reverses both steps in the
			// opposite order.
			SystemSetting sys = SingletonClass<ConfigData>.Instance.SystemSetting;
			pos.x *= sys.FesScreenScale;
			pos.y *= sys.FesScreenScale;
			pos.x += sys.FesScreenPositionShift[0];
			pos.y -= sys.FesScreenPositionShift[1];
			return pos;
		}

		//シフトとスケール設定逆適応
		public Vector2 RestorePositionShiftAndScaleSetting(Vector2 pos)
		{
			// Undoes the shift first, then the scale: (210, 180) becomes (200, 200), then (100,
			// 100).
			SystemSetting sys = SingletonClass<ConfigData>.Instance.SystemSetting;
			pos.x -= sys.FesScreenPositionShift[0];
			pos.y += sys.FesScreenPositionShift[1];
			pos.x /= sys.FesScreenScale;
			pos.y /= sys.FesScreenScale;
			return pos;
		}

		//コマンドを分割に用いるセパレータ
		private static char[] SpritParamSeparator = new char[] { ' ', '\t' };
		//オブジェクトコマンドのセパレータ
		private static char[] SpritObjectSeparator = new char[] { '[', ']' };


	}
}
