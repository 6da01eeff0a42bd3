/*
 * Base for language files. The public Load and Save store the uppercased scene name, the language
 * and the scene data, clear errors, and then call the protected overrides. The base versions of
 * those overrides just return false.
 */
using System;

namespace DalraDor.Localize
{
    public abstract class LanguageFile : ErrorMessage
    {
        public LanguageType? languageType { get; set; } = null;
        protected string SceneName = "";
        public LanguageScene CurrentScene { get; protected set; } = null;
        public LanguageScene BaseScene { get; protected set; } = null;

        public LanguageFile()
        {
        }

        public LanguageScene Load(string sceneName, LanguageType? languageType = null)
        {
            // A null argument keeps the language stored earlier.
            this.languageType = languageType ?? this.languageType;
            SceneName = sceneName.ToUpper();
            ClearError();

            // Returns CurrentScene as set by the override, and that value can itself be null even
            // when loading succeeds.
            if( Load() == true ) return CurrentScene;

            return null;
        }

        public bool Save(string sceneName, LanguageScene scene, LanguageScene baseScene = null)
        {
            SceneName = sceneName.ToUpper();
            CurrentScene = scene;
            BaseScene = baseScene;
            ClearError();

            return Save();
        }

        protected virtual bool Load()
        {
            return false;
        }
        protected virtual bool Save()
        {
            return false;
        }

        public virtual bool SetPath(string scenePath, LanguageType? languageType = null, bool isSave = false)
        {
            return false;
        }

        public virtual string[] EnumerateFiles()
        {
            return null;
        }
    }
}
