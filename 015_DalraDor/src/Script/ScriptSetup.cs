/*
 * Creating a ScriptSetup builds the default scene script model under the DalraDorDefaultScene
 * name, with the LoaderCsScene loader, DalraDor pre-processing and macros, and a Flow.
 */
using DalraDor.Develop;

namespace DalraDor.Script
{
    public class ScriptSetup
    {
        public ScriptSetup() { DefaultRegister(); }

        private void DefaultRegister()
        {
            // The DalraDor (Yaml/FES) script.
            new ScriptModel(new ScriptModelSetting()
            {
                Name = ScriptModelName.DalraDorDefaultScene,
                Loader = new LoaderCsScene(),
                PreProcess = new PreProcessDalraDor(),
                Macro = new MacroDalraDor(),
                Flow = new Flow()
            });
        }
    }
}
