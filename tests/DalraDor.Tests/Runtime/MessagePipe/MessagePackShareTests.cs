using DalraDor.MessagePackShare;
using MessagePack;
using Xunit;

namespace DalraDor.Tests.Runtime.MessagePipe
{
	public class MessagePackShareTests
	{
		// The develop pipe sends ParamObject through the options MessagePackStartup registers
		// (GeneratedResolver first): the private Sender goes over the wire, Tag never does.
		[Fact]
		public void ParamObjectCrossesThePipeFormat()
		{
			MessagePackStartup.Initialize();
			MessagePackStartup.Initialize();	// a second call must not register again

			var sent = new ParamObject("tool") { Command = "Scene", Param = "Get", Hash = 7, tag = new byte[] { 1, 2 }, tagType = "bytes", Tag = "local" };
			var bytes = MessagePackSerializer.Serialize(sent);
			Assert.Equal("[\"tool\",\"Scene\",\"Get\",7,\"AQI=\",\"bytes\"]", MessagePackSerializer.ConvertToJson(bytes));

			var got = MessagePackSerializer.Deserialize<ParamObject>(bytes);
			Assert.Equal(("tool", "Scene", "Get", 7, "bytes"), (got.Sender, got.Command, got.Param, got.Hash, got.tagType));
			Assert.Equal(new byte[] { 1, 2 }, got.tag);
			Assert.Null(got.Tag);

			var host = MessagePackSerializer.Deserialize<HostAddress>(MessagePackSerializer.Serialize(new HostAddress("127.0.0.1", 38240) { Name = "DeveloperTool" }));
			Assert.Equal(("127.0.0.1:38240", "DeveloperTool"), (host.ToString(), host.Name));
		}
	}
}
