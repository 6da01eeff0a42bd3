/*
 * Name under which ScriptSetup registers the default DalraDor scene script model.
 */
using UnityEngine;

namespace DalraDor.Script
{
    public class ScriptModelName
    {
        public const string DalraDorDefaultScene = "DalraDorScene";
    }
}
