/*
 * Enums for the transport mode, two fixed port numbers and a request outcome. The mode and outcome
 * enums default to Unknown and None.
 */
namespace DalraDor.MessagePipe
{
	public enum ProviderMode
	{
		Unknown,
		Udp,
		Tcp,
		NamedPipe,
	}

	public enum ProviderPort
	{
		DalraDor = 38222,
		DeveloperTool = 38240,
	}

	public enum RequestResult
	{
		None,
		OK,
		Error,
		Timeout,
	}
}
