/*
 * Message text that also records which kind of write came last: IsSetName after a name was set,
 * and IsDefineOnly when a name or an indexed line was written without appending text.
 */
namespace DalraDor.Script
{
	public class MessageTextCsScene : MessageText
	{
		public bool IsDefineOnly { get; protected set; }
		public bool IsSetName { get; protected set; }

		public MessageTextCsScene()
		{
			IsDefineOnly = false;
			IsSetName = false;
		}

		public override void SetName(string text)
		{
			base.SetName(text);

			IsDefineOnly = true;
			IsSetName = true;
		}

		public override void AddText(string text)
		{
			base.AddText(text);

			IsDefineOnly = false;
			IsSetName = false;
		}

		public override void AddText(int index, string text)
		{
			base.AddText(index, text);

			IsDefineOnly = true;
			IsSetName = false;
		}

		public override void SetNameAndText(string name, string text)
		{
			// The base method calls the overridden SetName and AddText, whose flags are then
			// replaced here, leaving IsDefineOnly false and IsSetName true.
			base.SetNameAndText(name, text);

			IsDefineOnly = false;
			IsSetName = true;
		}



	}
}
