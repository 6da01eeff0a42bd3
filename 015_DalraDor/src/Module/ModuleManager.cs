/*
 * Registers module objects keyed by their concrete runtime type and fans lifecycle calls out to
 * each of them: Initialize, the IsInitialized check, BeforeUpdate, Update, the develop-view
 * toggle, and save and load. Setup fills the registry from module.yaml when that file can be read
 * and parsed. Otherwise it registers the two default modules. The save methods collect a
 * StreamFolder from every module implementing IModuleSave or IModuleGlobalSave. The load methods
 * pass the stored folder back to those same modules.
 */
using System;
using System.Collections.Generic;
using DalraDor;
using DalraDor.File;
using DalraDor.Module;
using DalraDor.Utility;

namespace DalraDor.Module
{
    /// <summary>
    /// システム機能の管理クラス
    /// </summary>
    public class ModuleManager : SingletonClass<ModuleManager>
    {
        /// <summary>
        /// Read through the CONFIG file tag.
        /// </summary>
        private const string ConfigPath = "module.yaml";

        /// システム機能の管理体
        private Dictionary<Type, ModuleTable> moduleList = new Dictionary<Type, ModuleTable>();

        /// <summary>
        /// Registry entry wrapping one module instance.
        /// </summary>
        public struct ModuleTable
        {
            public ModuleBase Module;

            public ModuleTable(ModuleBase module)
            {
                this.Module = module;
            }
        }

        public ModuleManager()
        {
        }

        public void Setup()
        {
            // Once the config parses, the defaults are skipped even if it named no known modules,
            // which leaves the registry empty.
            if (LoadFromConfig()) {
                return;
            }

            // 初期で使用するモジュールを登録する
            Add(new ModuleDalraDor2());
            Add(new ModuleFeScript());
        }

        private bool LoadFromConfig()
        {
            // A null result, meaning the file could not be read, makes Setup fall back to the
            // defaults.
            var configText = new FileTag("CONFIG").ReadFile(ConfigPath);
            if (configText == null) {
                return false;
            }

            var root = new ParserYaml().ParseString(configText);
            if (root == null) {
                return false;
            }

            var moduleNames = ModuleNames.Instance;
            // The root is treated as a NodeContainer whose top-level keys are module names.
            // Unknown names, and names Load cannot build, are skipped. Each module receives its
            // own subtree in Setup before it is registered.
            foreach (var type in ((NodeContainer)root).Keys) {
                if (moduleNames.Exists(type)) {
                    var module = moduleNames.Load(type);
                    if (module != null) {
                        module.Setup(((NodeContainer)root)[type]);
                        Add(module);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 登録されているモジュールを指定して取得する
        /// </summary>
        /// <returns>The module.</returns>
        public T GetModule<T>() where T : ModuleBase
        {
            // The lookup uses the exact registered type, so asking for a base class returns null.
            // For example, GetModule<ModuleBase>() finds nothing, because entries are keyed by
            // concrete types such as ModuleFeScript.
            var type = typeof(T);
            if (moduleList.TryGetValue(type, out var value)) {
                var module = value.Module as T;
                if (module != null) {
                    return module;
                }
            }
            return null;
        }

        /// <summary>
        /// モジュールの追加
        /// </summary>
        /// <param name="module">Module.</param>
        public void Add(ModuleBase module)
        {
            var type = module.GetType();
            // A second module of the same concrete type is ignored, and the first one registered
            // is kept.
            if (moduleList.ContainsKey(type)) {
                return;
            }
            var table = new ModuleTable(module);
            moduleList.Add(type, table);
        }

        /// <summary>
        /// 初期化
        /// </summary>
        public void Initialize()
        {
            foreach (var table in moduleList) {
                table.Value.Module.Initialize();
            }
        }

        /// <summary>
        /// 初期化が終わっているか
        /// </summary>
        /// <returns><c>true</c>, if initialized was ised, <c>false</c> otherwise.</returns>
        public bool IsInitialized()
        {
            // An empty registry counts as initialized.
            foreach (var table in moduleList) {
                if (table.Value.Module.IsInitialized() == false) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 更新
        /// </summary>
        public void Update(float deltaTime)
        {
            foreach (var table in moduleList) {
                table.Value.Module.Update(deltaTime);
            }
        }

        /// <summary>
        /// 初期更新
        /// </summary>
        public void BeforeUpdate()
        {
            foreach (var table in moduleList) {
                table.Value.Module.BeforeUpdate();
            }
        }

        public void ToggleDevelopView(bool isActive)
        {
            foreach (var table in moduleList) {
                table.Value.Module.OnToggleDevelopView(isActive);
            }
        }

        public StreamFolder OnModuleSave()
        {
            var folder = new StreamFolder();

            foreach (var table in moduleList) {
                if (table.Value.Module is IModuleSave module) {
                    var list = new StreamFolder();
                    module.OnModuleSave(list);

                    var moduleName = "module";
                    folder.AddFolder(moduleName, list);
                }
            }

            // Null signals that no registered module implements IModuleSave.
            if (folder.Folders.Count > 0) {
                return folder;
            } else {
                return null;
            }
        }

        public void OnModuleLoad(StreamFolder moduleFolder)
        {
            foreach (var table in moduleList) {
                if (table.Value.Module is IModuleSave module) {
                    var moduleName = "module";
                    // Modules whose entry is absent from the folder are not called.
                    if (moduleFolder.Folders.TryGetValue(moduleName, out var list)) {
                        module.OnModuleLoad(list);
                    }
                }
            }
        }

        public StreamFolder OnModuleGlobalSave()
        {
            var folder = new StreamFolder();

            foreach (var table in moduleList) {
                if (table.Value.Module is IModuleGlobalSave module) {
                    var list = new StreamFolder();
                    module.OnModuleGlobalSave(list);

                    var moduleName = "module";
                    folder.AddFolder(moduleName, list);
                }
            }

            // Null signals that no registered module implements IModuleGlobalSave.
            if (folder.Folders.Count > 0) {
                return folder;
            } else {
                return null;
            }
        }

        public void OnModuleGlobalLoad(StreamFolder moduleFolder)
        {
            foreach (var table in moduleList) {
                if (table.Value.Module is IModuleGlobalSave module) {
                    var moduleName = "module";
                    // Modules with no matching entry are left unloaded.
                    if (moduleFolder.Folders.TryGetValue(moduleName, out var list)) {
                        module.OnModuleGlobalLoad(list);
                    }
                }
            }
        }
    }
}
