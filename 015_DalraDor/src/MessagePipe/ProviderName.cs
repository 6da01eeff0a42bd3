namespace DalraDor.MessagePipe
{
	/// <summary>
	/// Sender names placed in ParamObject.Sender.
	/// </summary>
	public class ProviderName
	{
		// ----- Server
		// -- Provider to Server
		public const string DalraDor = "DalraDor";

		// ----- Client
		// -- DeveloperSystem to DeveloperTool
		public const string DeveloperTool = "DeveloperTool";
	}
}
