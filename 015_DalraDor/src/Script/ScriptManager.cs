/*
 * Entry point for starting a script or a UI by type name. LoadScript starts an FES script through
 * the FeScript module, or adds a Lua script to the Lua manager under Flow. On failure it logs a
 * message and returns null. LoadUI returns a UI container for the allowed UI types, loading it
 * through its UI manager the first time.
 */
using System.Linq;
using DalraDor;
using DalraDor.File;
using DalraDor.UI;
using UnityEngine;

namespace DalraDor.Script
{
    public class ScriptManager : SingletonClass<ScriptManager>
    {
        /// <summary>
        /// Types LoadUI accepts, matched case-sensitively, unlike LoadScript.
        /// </summary>
        private string[] UITypes = new string[]
        {
            "lua"
        };

        public const string typeFes = "fes";
        public const string typeLua = "lua";

        /// <summary>
        /// You can load a FES script or a Lua script.
        /// </summary>
        public IScriptTask LoadScript(string type, string filename)
        {
            string error = "";

            // Lower-casing lets FES and Lua be given in any case; a null type throws here.
            type = type.ToLower();
            switch (type)
            {
                case (typeFes):
                    {
                        var fesTask = Module.ModuleFeScript.FeScript.LoadScript(filename);
                        // Only a TaskFeScript result is started: its player is initialized with
                        // the game VRAM reference and 1000, then started.
                        if (fesTask is Module.FeScript.TaskFeScript feTask)
                        {
                            feTask.fesPlayer.Initialize(SystemData.ReferenceVram.Game, 1000);
                            feTask.fesPlayer.Start();
                            return fesTask;
                        }
                    }
                    error = $"FESスクリプト {filename} をロード出来ませんでした";
                    break;

                case (typeLua):
                    {
                        // Added under the name Flow; null means the script could not be loaded.
                        var luaTask = LuaManager.Instance.AddScript("Flow", filename);
                        if (luaTask != null)
                        {
                            return luaTask;
                        }
                    }
                    error = $"Luaスクリプト {filename} をロード出来ませんでした";
                    break;

                default:
                    error = $"スクリプト {filename} で、無効なタイプ {type} が指定されています";
                    break;
            }

            // Every failing case logs its message once and returns null.
            DalraDor.Log(error);

            return null;
        }

        public UIContainer LoadUI(string type, string filename)
        {
            if (!UITypes.Contains(type))
            {
                return null;
            }

            var uiManager = UIManager.GetManager(type);
            if (uiManager != null)
            {
                // A UI the manager already holds is returned without reloading.
                var ui = uiManager[filename];
                if (ui != null)
                {
                    return ui;
                }

                // After a successful Load, the container is fetched again through the indexer.
                if (uiManager.Load(filename))
                {
                    return uiManager[filename];
                }
            }

            return null;
        }
    }
}
