/*
 * Maps module name strings to new module instances. Names lists the names that are recognized,
 * Exists checks a name against that list, and Load builds a fresh module for a known name or
 * returns null otherwise. ModuleManager uses Exists and then Load while reading its config.
 */
using System;
using System.Collections.Generic;

namespace DalraDor.Module
{
    /// <summary>
    /// サポート用機能のクラス
    /// </summary>
    public class ModuleNames : SingletonClass<ModuleNames>
    {
        public const string DalraDor2 = "DalraDor2";
        public const string FeScript = "FeScript";

        /// <summary>
        /// 名前一覧
        /// </summary>
        public List<string> Names { get; private set; }

        public ModuleNames()
        {
            var names = new List<string>();
            names.Add(DalraDor2);
            names.Add(FeScript);

            Names = names;
        }

        /// <summary>
        /// 指定された機能が存在するか
        /// </summary>
        /// <returns>存在する場合trueを返す</returns>
        public bool Exists(string name)
        {
            return Names.Contains(name);
        }

        /// <summary>
        /// 機能を作る
        /// </summary>
        /// <returns>The load.</returns>
        /// <param name="name">Name.</param>
        public ModuleBase Load(string name)
        {
            // Matching is exact and case-sensitive, and each call creates a new module instance.
            switch (name) {
            case DalraDor2:
                return new ModuleDalraDor2();
            case FeScript:
                return new ModuleFeScript();
            default:
                return null;
            }
        }
    }
}
