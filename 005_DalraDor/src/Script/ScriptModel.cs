/*
 * Turns scenario files into runnable ScriptTask objects and drives them every frame. Setup
 * registers the model with ScriptModelManager under the setting's name and takes the setting's
 * loader, preprocessor, macro and flow components; the task-creating methods use those components,
 * so Setup must succeed first. Load sends source text through preprocessing (includes), then macro
 * expansion, then the flow parser, to produce LabelBlocks. It reuses a compiled .cstx file when
 * that file is not older than the .txt source, and in develop mode it writes the compiled file
 * back. Created tasks are kept in scriptTasks, which OnUpdate prunes and sorts before updating,
 * and which OnSaveData and OnLoadData store and rebuild by task name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using DalraDor.File;

namespace DalraDor.Script
{
	public class ScriptModel : ErrorMessage, ISaveData
	{
		/// <summary>
		/// このモデルは登録されているか
		/// </summary>
		public bool IsRegister { get { return RegisterName != null; } }

		/// <summary>
		/// インクルード処理されたテキスト
		/// </summary>
		public IncludedSourceText IncludedText { get; protected set; }

		/// <summary>
		/// マクロ展開された命令テキスト
		/// </summary>
		public MacroExpandedText MacroExpandedText { get; protected set; }

		/// <summary>
		/// ロードクラス
		/// </summary>
		public ScriptLoader LoaderModel { get; protected set; }

		/// <summary>
		/// プリプロセッサ
		/// </summary>
		public PreProcess PreProcessModel { get; protected set; }

		/// <summary>
		/// マクロ処理
		/// </summary>
		public Macro MacroModel { get; protected set; }

		/// <summary>
		/// 命令セット
		/// </summary>
		public Flow FlowModel { get; protected set; }

		// ラベルからのロードを許可する
		public bool canLabelLoad { get; protected set; } = false;

		/// <summary>
		/// 登録名
		/// </summary>
		public string RegisterName { get; protected set; } = null;

		/// <summary>
		/// Both properties return null until Setup has assigned a loader.
		/// </summary>
		public string TagName => LoaderModel?.FileTag.TagName;
		public string Extension => LoaderModel?.FileTag?.Extension;
		/// <summary>
		/// True only after a Load that parsed the source and then saved a compiled file in develop
		/// mode; every Load resets it to false first.
		/// </summary>
		public bool IsUpdated { get; private set; }

		/// <summary>
		/// When true, each Load that parses source text also writes the .cstx compiled file for it.
		/// </summary>
		public bool isDevelopMode = true;

		/// <summary>
		/// ScriptTask
		/// </summary>
		private List<ScriptTask> scriptTasks = new List<ScriptTask>();

		/// <summary>
		/// プロトタイプのTask
		/// </summary>
		protected ScriptTask modelTask = null;

		public ScriptModel() { }

		public ScriptModel(ScriptModelSetting setting)
		{
			Setup(setting);
		}

		/// <summary>
		/// Returns false and changes nothing when this model already has a name, when the name is
		/// already taken in the manager, or when the setting is disabled. Registration raises the
		/// manager's add-model event before the loader, preprocessor, macro and flow fields are
		/// assigned.
		/// </summary>
		public bool Setup(ScriptModelSetting setting)
		{
			var manager = ScriptModelManager.Instance;

			if(IsRegister || manager.ContainsKey(setting.Name))
			{
				return false;
			}

			if(!setting.IsEnable)
			{
				return false;
			}

			RegisterName = setting.Name;
			manager.Add(RegisterName, this);
	
			LoaderModel   = setting.Loader;
			PreProcessModel = setting.PreProcess;
			MacroModel    = setting.Macro;
			FlowModel     = setting.Flow;
			return true;
		}




		/// <summary>
		/// ScriptTaskのリスト
		/// </summary>
		public IReadOnlyList<ScriptTask> ScriptTasks
		{
			get => scriptTasks;
		}

		/// <summary>
		/// ScriptTaskのプロトタイプを設定する
		/// </summary>
		public void SetModelTask(ScriptTask modelTask)
		{
			this.modelTask = modelTask;
		}

		/// <summary>
		/// ScriptTaskを作成する
		/// </summary>
		protected virtual ScriptTask CreateTask()
		{
			// With no prototype a plain ScriptTask is returned; with one, the prototype's own
			// CreateTask override decides the concrete type of every new task.
			if(modelTask == null)
			{
				return new ScriptTask();
			}
			return modelTask.CreateTask();
		}

		protected void Clear()
		{
			// Ending each task before the list is emptied unlinks it from its parent and children
			// and raises the manager's remove event.
			foreach(var t in scriptTasks)
			{
				t.EndTask();
			}
			scriptTasks.Clear();
		}


		public ScriptTask AddTaskFromFile(string fileName, int order = 0)
		{
			// Only a task that was built successfully is stored and announced; a failure returns
			// null and leaves its errors on this model.
			ScriptTask task = CreateTaskFromFile(fileName, order);
			if(task == null)
			{
				return null;
			}
			AddScriptTask(task);
			return task;
		}

		public ScriptTask AddTaskFromLabel(string label, int order = 0)
		{
			if(!canLabelLoad)
			{
				return null;
			}
			ScriptTask task = CreateTaskFromLabel(label, order);
			if(task == null)
			{
				return null;
			}
			AddScriptTask(task);
			return task;
		}

		/// <summary>
		/// ScriptTaskを追加する。
		/// </summary>
		protected void AddScriptTask(ScriptTask script)
		{
			scriptTasks.Add(script);
			// The event is raised after the task is already in the list, so handlers can find it
			// in ScriptTasks.
			ScriptModelManager.Instance.CallEventAddScriptTask(script);
		}

		/// <summary>
		/// ファイルからScriptTaskを作成する。 Setup後に呼ぶ
		/// </summary>
		public ScriptTask CreateTaskFromFile(string fileName, int order = 0)
		{
			LabelBlocks blocks = Load(fileName);
			if(blocks == null)
			{
				return null;
			}
			ScriptTask task = CreateTask();
			task.Initialize(this, blocks);
			// The path from the loader and an empty label mark the task as file-based when it is
			// saved; TaskName, the bare file name, becomes its save key.
			task.SetSource(LoaderModel.GetFilePath(fileName));
			task.TaskName = fileName;
			return task;
		}

		/// <summary>
		/// ラベルからScriptTaskを作成する。 Setup後に呼ぶ
		/// </summary>
		public ScriptTask CreateTaskFromLabel(string label, int order = 0)
		{
			if(!canLabelLoad)
			{
				return null;
			}

			// The label is looked up in the loader's label table; when it is missing, the error
			// list receives the message followed by every known label name.
			LabelInfo labelInfo = LoaderModel.FindLabel(label);
			if(labelInfo == null)
			{
				AddError("Label [" + label + "] not found in ...");
				AddError(LoaderModel.GetLabels().Keys);
				return null;
			}
			// The whole file that contains the label is loaded, and the read position is moved to
			// the label afterwards.
			var task = CreateTaskFromFile(labelInfo.FilePath, order);
			if(task == null)
			{
				AddError("Can not create task from file [" + labelInfo.FilePath + "]");
				return null;
			}
			if(task != null)
			{
				var block = task.LabelBlocks;
				task.Initialize(this, block);
				// The flow model is told the starting label before the blocks jump to it; a label
				// that the loaded blocks do not contain makes this method return null.
				var names = block.SplitName(label);
				FlowModel.SetInitialLabel(names);
				if(!block.SetLabel(names))
				{
					return null;
				}
				task.SetSource(labelInfo.FilePath, label);
				// TaskName takes the form "path : #label", so tasks started from different labels
				// of one file get distinct save keys.
				task.TaskName = labelInfo.FilePath + " : #" + label;
			}
			return task;
		}

		protected void SortTask()
		{
			foreach(var t in scriptTasks)
			{
				if(t.IsEnd)
				{
					UnityEngine.Debug.Log("task " + t.TaskName + " を削除します");
				}
			}
			scriptTasks.RemoveAll(o => o.IsEnd);
			// Ended tasks are removed first, and the rest are ordered by ascending ExecuteOrder;
			// List.Sort is not stable, so tasks with equal ExecuteOrder may change places between
			// frames.
			scriptTasks.Sort((a, b) => a.ExecuteOrder.CompareTo(b.ExecuteOrder));
		}

		/// <summary>
		/// AppCore.Updateの呼出に合わせ、毎フレーム実行される
		/// </summary>
		/// <param name="deltaTime">前フレームからの時間</param>
		public virtual void OnUpdate(float deltaTime)
		{
			SortTask();

			if(scriptTasks.Count == 0)
			{
				return;
			}

			// The count is taken before the loop, so a task appended during this frame is not
			// updated until the next one.
			int count = scriptTasks.Count;
			for(int i = 0; i < count; i++)
			{
				ScriptTask task = scriptTasks[i];
				task.OnUpdate(deltaTime);
			}
		}

		/// <summary>
		/// ファイルからシナリオを読み込み Script化
		/// </summary>
		/// <param name="checkCompiledFile">コンパイル済みファイルの使用を許可する</param>
		public LabelBlocks Load(string fileName, bool checkCompiledFile = true, bool isCleanUp = false)
		{
			// The flag and the error list are reset so that both describe only this call.
			IsUpdated = false;
			ClearError();

			LabelBlocks data;
			// The compiled file is tried first only when this is allowed and the source is not
			// newer; a missing, unreadable or unparsable compiled file makes Load fall through to
			// the full source pipeline.
			if(checkCompiledFile && !CheckSourceUpdated(fileName))
			{
				MacroExpandedText = LoadCompiledFile(fileName);
				if(MacroExpandedText != null)
				{
					data = FlowLoadScript();
					if(data != null)
					{
						IncludedText = null;
						return data;
					}
				}
			}


			TextFile textFile = LoaderModel.LoadText(fileName);
			if(textFile == null)
			{
				// The generic message is added only when the loader has not recorded an error of
				// its own.
				if(!LoaderModel.IsError)
				{
					AddError("ファイル \"" + fileName + "\" の読み込みに失敗しました");
				}
				return null;
			}

			//PreProcessの開始
			IncludedText = PreProcessModel.ProcessFile(LoaderModel, textFile);
			if(PreProcessModel.IsError)
			{
				AddError(PreProcessModel.Errors);
				return null;
			}

			// Rewinds the included text to its start before the macro step reads it.
			IncludedText.Seek(0);

			//Macroの開始
			MacroExpandedText = MacroModel.Expand(IncludedText);
			if(MacroModel.IsError)
			{
				AddError(MacroModel.Errors);
				return null;
			}

			// Clean-up runs only after a successful macro expansion, because it maps source lines
			// through both IncludedText and MacroExpandedText.
			if(isCleanUp)
			{
				CleanUpText(textFile);
			}

			// Success is judged by the flow model's error flag, not by whether data is null.
			data = FlowLoadScript();
			if(FlowModel.IsError)
			{
				AddError(FlowModel.Errors);
				return null;
			}

			//コンパイル済みファイルを保存。
			if(isDevelopMode)
			{
				// The compiled file holds the macro-expanded text rather than the LabelBlocks, and
				// a later compiled load parses it again through FlowLoadScript.
				SaveCompiledFile(fileName, data);
				IsUpdated = true;
			}

			return data;
		}

		LabelBlocks FlowLoadScript()
		{
			// Parses whatever MacroExpandedText holds at this moment, with the loader's label
			// manager, so MacroExpandedText must be set before this runs.
			return FlowModel.LoadScript(MacroExpandedText, LoaderModel.LabelManager);
		}

		/// <summary>
		/// ラベルに対応するスクリプトをロードする
		/// </summary>
		public LabelBlocks LoadFromLabel(string label)
		{
			LabelInfo labelInfo = LoaderModel.FindLabel(label);
			if(labelInfo == null)
			{
				AddError("Label [" + label + "] not found in ...");
				AddError(LoaderModel.GetLabels().Keys);
				return null;
			}
			LabelBlocks LabelBlocks = Load(labelInfo.FilePath);
			if(LabelBlocks == null)
			{
				return null;
			}
			var names = LabelBlocks.SplitName(label);
			// A label that splits into a single part gets "1" appended as its second part; for
			// example, the list "intro" becomes "intro", "1".
			if(names.Count == 1) names.Add("1");
			if(!LabelBlocks.SetLabel(names))
			{
				return null;
			}
			return LabelBlocks;
		}

		private void CleanUpText(TextFile sourceText)
		{
			// Scans the raw source from its top for the first label whose name does not begin with
			// "include" (the check ignores case), translates that line into a block of the
			// expanded text, and removes the leading blocks up to it. As a result, only the
			// include-labelled sections at the start of the file are dropped.
			var manager = LoaderModel.LabelManager;
			if(manager == null) return;


			var text = sourceText;
			string name = null;
			text.Seek(0);
			while(text.GetLine(out var line))
			{
				name = manager.CheckLabel(line);
				if(!string.IsNullOrEmpty(name))
				{
					// A name shorter than "include" cannot carry that prefix, so the scan stops at
					// it.
					if(name.Length < "include".Length)
					{
						break;
					}
					if("include" != name.Substring(0, "include".Length).ToLower())
					{
						break;
					}
				}
				text.StepLine();
			}
			// An empty name means the last line read was not a label, so nothing is removed.
			if(string.IsNullOrEmpty(name)) return;

			// The stopping line is translated twice, first from the raw source line to an
			// included-text line and then to a macro-expanded line; the block index of that line
			// bounds the removal.
			int ln = text.CurrentLine;
			int incLn = IncludedText.FindSourceLine(sourceText, ln);
			int intLn = MacroExpandedText.FindSourceLine(incLn);

			var macroExtText = MacroExpandedText;
			macroExtText.Seek(intLn);
			int blockLine = macroExtText.CurrentBlockIndex;
			macroExtText.RemoveBlock(0, blockLine);
		}

		public bool EnumerateLabels()
		{
			return LoaderModel.LabelManager.EnumerateLabels();
		}

		protected string SetSourceExtension(string filename)
		{
			return Path.ChangeExtension(filename, "txt");
		}

		protected string SetCompiledExtension(string filename)
		{
			return Path.ChangeExtension(filename, "cstx");
		}

		/// <summary>
		/// A timestamp of DateTime.MinValue counts as no file. A missing source gives false, so the
		/// compiled file is used; a missing compiled file gives true. Otherwise the result is true
		/// only when the source is strictly newer.
		/// </summary>
		protected bool CheckSourceUpdated(string filename)
		{
			string sourceFileName	   = SetSourceExtension(filename);
			string compiledFileName  = SetCompiledExtension(filename);

			DateTime sourceTime   = LoaderModel.FileTag.GetFileTime(sourceFileName);
			DateTime compiledTime = LoaderModel.FileTag.GetFileTime(compiledFileName);
			if(sourceTime == DateTime.MinValue)
			{
				return false;
			}

			if(compiledTime == DateTime.MinValue)
			{
				return true;
			}

			if(sourceTime > compiledTime)
			{
				return true;
			}

			return false;
		}



		#region コンパイルされたシナリオ関連
		FileInfo sourceFileInfo;
		FileInfo compiledFileInfo;

		private MacroExpandedText LoadCompiledFile(string fileName)
		{
			// Any null along the way, or bytes that MacroExpandedText rejects, gives null, so Load
			// falls back to the source.
			string filePath = LoaderModel.FileTag.GetFilePath(fileName);
			if(filePath == null)
			{
				return null;
			}
			filePath = SetCompiledExtension(filePath);

			byte[] bytes = FileManager.Instance.ReadBytes(LoaderModel.FileTag.TagName, filePath);
			if(bytes == null)
			{
				return null;
			}

			MacroExpandedText expText = new MacroExpandedText(bytes);
			if(!expText.IsLoadOK)
			{
				return null;
			}
			return expText;
		}

		private bool SaveCompiledFile(string fileName, LabelBlocks flowData)
		{
			// Writes the current MacroExpandedText to the source's full path with a .cstx
			// extension, and returns false when the file tag cannot resolve that path.
			string filePath = LoaderModel.FileTag.GetFileFullPath(fileName);
			if(filePath == null)
			{
				return false;
			}
			filePath = SetCompiledExtension(filePath);
			return MacroExpandedText.Save(filePath);
		}
		#endregion




		#region ファイルコンバート

		/// <summary>
		/// 全シナリオファイルのコンパイル
		/// </summary>
		/// <param name="callback">コンパイル完了毎に文字列通知し、最後にnullが通知される。</param>
		public void CompileAll(Action<string> callback)
		{
			// Lists the top-level files of the loader's tag and compiles them inside a Task that
			// Task.Start hands to the current scheduler, so the callbacks do not run within this
			// call.
			var files = LoaderModel.FileTag.GetFiles(FileTag.Search.TopOnly);
			var task = CompileTask(files, callback);
			task.Start();
		}

		Task CompileTask(IList<string> files, Action<string> callback)
		{
			return new Task(() => {
				List<string> log = new List<string>();
				foreach(var filename in files)
				{
					// Files that the label manager does not accept as scripts are skipped, and no
					// callback is made for them.
					if(!LoaderModel.LabelManager.CheckScriptPath(filename)) continue;

					// Passing false forces every script to be parsed again from source; in develop
					// mode each success rewrites its compiled file.
					var labels = Load(filename, false);

					if(labels == null)
					{
						log.Add(filename);
					}
					// The callback fires for every processed file, whether it failed or not;
					// failures are only collected in log.
					callback(filename);
				}
				// Errors from each file's Load are cleared, so afterwards the list holds only the
				// count line and the failed file names.
				ClearError();
				if(log.Count > 0)
				{
					AddError(string.Format("{0} files error.", log.Count));
					AddError(log);
				}
				// A null callback marks the end of the batch.
				callback(null);
			});
		}
		#endregion
		


		#region ISaveDataの実装
		public virtual void OnSaveData(SaveBuffer saveBuffer)
		{
			foreach(var task in ScriptTasks)
			{
				string taskName = task.TaskName;
				var buffer = new SaveBuffer();
				buffer.OnSaveDataProcess(task);
				// Each task gets its own nested buffer, stored under its TaskName, so two tasks
				// with the same name overwrite each other.
				saveBuffer[taskName] = buffer.ToByteArray();
			}
		}

		public virtual bool OnLoadData(SaveBuffer saveBuffer)
		{
			bool success = true;
			// Existing tasks are ended and dropped before the saved ones are rebuilt.
			Clear();

			// A throwaway task from CreateTask supplies the pack keys, so the keys follow the
			// current prototype's task type.
			var fileKeys = CreateTask().GetSavePackKeys();

			foreach(var o in saveBuffer.DataBuffer)
			{
				var buffer = SaveBuffer.FromByteArray(o.Value);
				buffer.AddPackKeys(fileKeys);
				if(!buffer.Unpack())
				{
					success = false;
					continue;
				}
				ScriptTask task;
				string file = buffer.GetString("file");
				string label = buffer.GetString("label");
				// An empty label means the task was started from a file; otherwise it is rebuilt
				// from its label, which requires canLabelLoad.
				if(string.IsNullOrEmpty(label))
				{
					task = CreateTaskFromFile(file);
				} else
				{
					task = CreateTaskFromLabel(label);
				}

				if(task == null)
				{
					success = false;
					continue;
				}
				// The task is registered with the save-load manager and then receives its saved
				// state; it is added to scriptTasks directly, so no add-task event is raised.
				SaveLoadManager.Instance.AddSaveDataObject(task);
				success &= task.OnLoadData(buffer);
				scriptTasks.Add(task);
			}
			return success;
		}

		public virtual void OnDebugData(SaveBuffer saveBuffer, SaveDebugText text)
		{
			var task = CreateTask();
			var taskPackKeys = task.GetSavePackKeys();
			text.Add("[ScriptModel]");
			foreach(var o in saveBuffer.DataBuffer)
			{
				var buffer = SaveBuffer.FromByteArray(o.Value);
				buffer.AddPackKeys(taskPackKeys);
				if(!buffer.Unpack())
				{
					continue;
				}
				string file = buffer.GetString("file");
				string label = buffer.GetString("label");
			}
		}
		public virtual bool OnAfterLoad()
		{
			return true;
		}

		#endregion



		#region Practical API
		public virtual List<string> GetSavePackKeys()
		{
			return null;
		}
		#endregion

	}
}
