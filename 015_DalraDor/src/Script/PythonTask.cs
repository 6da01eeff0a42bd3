/*
 * Task object that PythonManager stores by name; it holds no data.
 */
using System.Data.Common;

namespace DalraDor.Script
{
    public class PythonTask
	{
		public PythonTask(){}
	}
}
