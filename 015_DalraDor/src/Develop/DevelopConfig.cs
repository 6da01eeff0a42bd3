/*
 * Loads develop.json from the CONFIG file tag into ConfigData when constructed. If that data has a
 * ConfigFiles entry holding a JSON object, the other .json files found under the tag are then
 * parsed into it, keyed by file name.
 */
using System;
using System.IO;
using DalraDor.File;
using DalraDor.JsonDictionary;

namespace DalraDor.Develop
{
	public class DevelopConfig
	{
        public JsonObject ConfigData { get; private set; }

        public DevelopConfig(DevelopManager manager)
        {
            this.manager = manager;
            LoadConfigFile();
        }

        private void LoadConfigFile()
        {
            Tag = new FileTag("CONFIG", "");
            var text = Tag.ReadFile(DevelopConfigFilename);
            // If the file cannot be read, or ParseJson gives null, ConfigData falls back to an
            // empty object, so it is never null afterwards.
            if(text != null) ConfigData = Json.ParseJson(text);
            if(ConfigData == null) ConfigData = new JsonObject();
            AddOtherConfigFiles();
        }

        private void AddOtherConfigFiles()
        {
            // Extra files are merged only when the loaded data has a ConfigFiles member that is a
            // JSON object, and they are added into that same object.
            var obj = ConfigData[ConfigFilesPath] as JsonObject;
            if(obj == null) return;
            foreach(var file in Tag.GetFiles(FileTag.Search.Exist))
            {
                var path = file.ToLower();
                if(path == ConfigFilesPath) continue;
                // The extension test uses the lowercased path, so FOO.JSON also qualifies.
                if(Path.GetExtension(path) != ".json") continue;
                var name = Path.GetFileName(file);
                var text = Tag.ReadFile(path);
                if(text != null)
                {
                    var newObj = Json.ParseJson(text);
                    if(newObj != null)
                    {
                        obj.Add(name, newObj);
                        continue;
                    }
                }
                // A file that cannot be read or parsed still gets an entry, as a JSON null, so its
                // name stays listed.
                obj.Add(name, new JsonNullValue());
            }
        }

        private DevelopManager manager;
        private FileTag Tag;
        private string DevelopConfigFilename = @"develop.json";
        private string ConfigFilesPath = @"ConfigFiles";
	}
}
