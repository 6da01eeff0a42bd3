/*
 * Holds one queued novel command: a textual form of the command line, wait and exit status
 * objects, and an optional action run when played. Clone builds a fresh instance and fills it
 * through CopyMember, which copies the status objects by their own Clone but shares the same
 * Action delegate.
 */
namespace DalraDor.Module.DalraDor2
{
    using System;
    using global::DalraDor.Command;

    public class NovelCommandModel : CommandModel
    {
        // 送られたコマンドの1行を再現したコマンド表現
        public string CommandString { get; private set; }

        public WaitStatus WaitStatus { get; set; } = new WaitStatus();

        public ExitStatus ExitStatus { get; set; } = new ExitStatus();

        /// <summary>
        /// Fixed at false for every instance of this type.
        /// </summary>
        public bool IsBlockEnd => false;

        public Action Action;

        public NovelCommandModel() : base(CommandType.Command)
        {
        }

        public NovelCommandModel(CommandType type) : base(type)
        {
        }

        public NovelCommandModel(string[] param) : base(CommandType.Command)
        {
        }

        public override CommandModel Clone()
        {
            var model = new NovelCommandModel();
            model.CopyMember(this);
            return model;
        }

        //オーバーライドメソッドの提供
        protected override void CopyMember(CommandModel _src)
        {
            base.CopyMember(_src);

            var src = _src as NovelCommandModel;
            if (null != src)
            {
                this.CommandString = src.CommandString;
                // Each status is cloned so changing the copy's wait or exit state leaves the
                // source untouched.
                this.WaitStatus = src.WaitStatus.Clone();
                this.ExitStatus = src.ExitStatus.Clone();
                this.Action = src.Action;
            }
        }

        public override bool Play()
        {
            // A model with no action still reports completion, since true is returned either way.
            this.Action?.Invoke();
            return true;
        }
    }
}
