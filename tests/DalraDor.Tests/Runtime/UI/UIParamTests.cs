using DalraDor.UI;
using DalraDor.Utility;
using UnityEngine;
using Xunit;

namespace DalraDor.Tests.Runtime.UI
{
	public class UIParamTests
	{
		// A Lua-UI .jsonc entry: each "array" element starts from the parsed parent; ids take "1,3-5".
		[Fact]
		public void JsoncEntryGivesParentAndChildParams()
		{
			var node = ParserJson.ParseJson(@"{ // title buttons
				""layer"": ""UI"", ""id"": ""1,3-5"", ""pos"": ""10 20"", ""pri"": 5, /* children */
				""array"": [ { ""file"": ""a"" }, { ""file"": ""b"", ""pos"": ""1 2 3"" }, ] }");
			var param = UIParam.CreateFromNode(node);

			Assert.Equal(new[] { 1, 3, 4, 5 }, param.IDs);
			Assert.Equal(new Vector3(10, 20, 0), param.Position);
			Assert.Equal(2, param.ChildParams.Length);
			Assert.Equal(("UI", "a", 5, new Vector3(10, 20, 0)), (param.ChildParams[0].ParentLayerName, param.ChildParams[0].FileName, param.ChildParams[0].Priority, param.ChildParams[0].Position));
			Assert.Equal(("b", new Vector3(1, 2, 3)), (param.ChildParams[1].FileName, param.ChildParams[1].Position));
		}

		[Theory]
		[InlineData(@"{ ""layer"": ""UI"", ""unknown"": 1 }")]
		[InlineData(@"{ ""pos"": ""10"" }")]
		[InlineData(@"{ ""array"": [ { ""array"": [] } ] }")]
		public void BadEntryIsRejected(string json)
		{
			Assert.Null(UIParam.CreateFromNode(ParserJson.ParseJson(json)));
		}
	}
}
