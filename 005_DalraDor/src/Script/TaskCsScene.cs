/*
 * A scene task that separates message text from commands. On its first Play it walks the blocks
 * from the current one onward, turns each non-message line into a CommandModel queued under its
 * source line, and then restores the read position. During playback PlayStep logs speaker names
 * and message lines, and on a command line it plays the commands queued for that source line. At a
 * block end it moves to the next label and sets an input wait, so Play pauses between blocks.
 */
using System.Collections.Generic;
using DalraDor.Command;

namespace DalraDor.Script {
	
	public class TaskCsScene : ScriptTask
	{
		protected FlowCsScene flowModel;

		public MessageTextCsScene MessageText { get; protected set; }

		protected CommandQueue commandQueue = new CommandQueue();
		protected bool isInitializeQueue = false;

		public TaskCsScene()
		{
			MessageText = new MessageTextCsScene();
		}

		protected override void Initialize()
		{
			base.Initialize();
			// The cast uses as, so a flow model that is not a FlowCsScene leaves flowModel null.
			flowModel = ScriptModel.FlowModel as FlowCsScene;
		}

		public override void EndTask()
		{
			base.EndTask();
		}


		/// <summary>
		/// シナリオ停止しているか
		/// </summary>
		protected override bool IsPlayWait { get { return false; } }


		public override void Play()
		{
			// The queue is built only once per task, on the first Play, after Initialize has bound
			// the blocks.
			if(!isInitializeQueue)
			{
				InitializeQueue();
				isInitializeQueue = true;
			}
			AddQueueScript();
			base.Play();
		}

		/// <summary>
		/// 次のブロックへ移動 trueは残ブロックあり falseは現ブロックがシナリオ最後
		/// </summary>
		protected override bool PlayNextBlock()
		{
			// When there is no next label the task ends; otherwise playback stops for input, any
			// block skip request is cancelled, and the message state is cleared for the new block.
			if(!LabelBlocks.StepLabel())
			{
				IsEnd = true;
				return false;
			}
			IsInputWait = true;
			IsBlockSkip = false;
			MessageText.Clear();
			return true;
		}

		/// <summary>
		/// エンジンの再生処理を抜けた状態毎に一回呼ばれる。
		/// </summary>
		protected override void PlayStep()
		{
			string line = LabelBlocks.GetLine();
			flowModel.CutComment(ref line);

			if(string.IsNullOrWhiteSpace(line))
			{
				return;
			}

			// A definition-only message line shows nothing; otherwise the speaker is shown when a
			// name was set, and the text is shown when the line index is above zero.
			if(flowModel.IsMessageText(line, MessageText))
			{
				if(MessageText.IsDefineOnly)
				{
					return;
				}

				if(MessageText.IsSetName)
				{
					DisplayMessageName();
				}

				if(MessageText.CurrentLine > 0)
				{
					DisplayMessageText(MessageText.CurrentLine);
				}
				return;
			}

			int sourceLine = LabelBlocks.CurrentSourceLine;
			// A false result means no commands are waiting at this source line, so nothing is
			// logged or played.
			if(!commandQueue.SetCurrentLine(sourceLine))
			{
				return;
			}
			UnityEngine.Debug.Log(line);

			// Every command the queue releases for this line is played at once, before Play steps
			// the cursor.
			while(commandQueue.Dequeue(out CommandModel command))
			{
				command.Play();
			}
		}

		/// <summary>
		/// メッセージ名を表示
		/// </summary>
		public virtual void DisplayMessageName()
		{
			string messageName = MessageText.NameText;
			UnityEngine.Debug.Log("【" + messageName + "】");
		}

		/// <summary>
		/// メッセージを表示
		/// </summary>
		/// <param name="index"></param>
		public virtual void DisplayMessageText(int index)
		{
			string messageText = MessageText[index];
			UnityEngine.Debug.Log(messageText ?? "");
		}

		/// <summary>
		/// commandQueue用のデータ作成
		/// </summary>
		protected virtual void InitializeQueue()
		{
			// The cursor is exported and imported again around the walk, so playback resumes
			// exactly where it was.
			var stock = LabelBlocks.ExportCurrent();
			while(LabelBlocks.CurrentBlock != null)
			{
				QueueBlock();
				LabelBlocks.StepLabel();
			}
			LabelBlocks.ImportCurrent(stock);
		}

		/// <summary>
		/// command queue用のデータ追加処理
		/// </summary>
		protected virtual void AddQueueScript()
		{
		}

		/// <summary>
		/// キューにコマンドを追加
		/// </summary>
		protected virtual bool QueueCommand(int line, string command)
		{
			command = command.Trim();
			var model = SetCommand( command );
			// SetCommand returns null in this class, so nothing is queued unless a subclass builds
			// commands; the method returns true in every case.
			if( model != null) {
				commandQueue.Enqueue( line, model);
			}
			return true;
		}

		protected virtual CommandModel SetCommand( string command )
		{
			return null;
		}

		/// <summary>
		/// 次のブロック開始までを、キューに入れる
		/// </summary>
		protected virtual void QueueBlock(List<string> label = null)
		{
			// Optionally jumps to the given label and queues each non-blank, non-message line of
			// that block with its source line; the saved cursor is always restored, and a null
			// current block queues nothing.
			var stock = LabelBlocks.ExportCurrent();
			if(label != null)
			{
				LabelBlocks.SetLabel(label);
			}
			if(LabelBlocks.CurrentBlock == null) {
				LabelBlocks.ImportCurrent(stock);
				return;
			}

			while(LabelBlocks.GetLine(out string line))
			{
				flowModel.CutComment(ref line);
				if(!string.IsNullOrWhiteSpace(line)) {
					if(!flowModel.IsMessageText(line, null)) {
						QueueCommand(LabelBlocks.CurrentSourceLine, line);
					}
				}
				LabelBlocks.StepLine();
			}
			LabelBlocks.ImportCurrent(stock);
		}
	}
}
