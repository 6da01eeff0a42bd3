/*
 * Python instance and scope types whose members all have empty bodies, so calls have no effect.
 */
using System.Data.Common;
using DalraDor;
using DalraDor.File;
using UnityEngine;

namespace DalraDor.Script
{
	public class PythonInstance
	{
		public DummyScope Scope = new DummyScope();

		public PythonInstance() { }

		public void Execute() { }

		public void LoadSource(string name) {}

		public void CallAction(string functionName) {}

		public class DummyScope
		{
			public void SetVariable(string key, object obj) {}
		}
	}
}
