/*
 * String constants used as command names and parameter values. Because they are const, the
 * compiler copies their values into the code that uses them, so changing a value also means
 * rebuilding that code.
 */
using System.Collections.Generic;

namespace DalraDor.MessagePipe
{
	public class CommandString
	{
		public const string Connect = "Connect";
		public const string Config = "Config";
		public const string Log = "Log";
		public const string Project = "Project";
		public const string Scene = "Scene";
		public const string Variable = "Variable";
	}

	public class ParamString
	{
		public const string None = "None";
		public const string OK = "OK";
		public const string Error = "Error";
		public const string Warning = "Warning";

		// Server Only
		public const string Request = "Request";
		public const string Response = "Response";
		public const string Close = "Close";

		// get
		public const string Get = "Get";
		public const string List = "List";
		public const string Select = "Select";

		// set
		public const string Set = "Set";
		public const string Step = "Step";
	}
}
