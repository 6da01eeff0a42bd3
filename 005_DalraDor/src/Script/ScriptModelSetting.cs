/*
 * Names the loader, preprocessor, macro and flow stages of a script model and creates models from
 * them.
 */
namespace DalraDor.Script
{
	public class ScriptModelSetting
	{
		public string Name;

		public ScriptLoader Loader;
		public PreProcess PreProcess;
		public Macro Macro;
		public Flow Flow;

		public virtual ScriptModel CreateModel()
		{
			return new ScriptModel();
		}

		public ScriptModel GetScriptModel()
		{
			// Falls back to a fresh model that has not gone through Setup when the manager has
			// none under Name.
			var model = SingletonClass<ScriptModelManager>.Instance[Name];
			if (model == null)
			{
				model = CreateModel();
			}

			return model;
		}

		public ScriptModel Register()
		{
			var model = CreateModel();

			// Returns null when Setup rejects these settings.
			return model.Setup(this) ? model : null;
		}

		public bool IsEnable
		{
			get
			{
				if (string.IsNullOrEmpty(Name) ||
					Loader == null ||
					PreProcess == null ||
					Macro == null ||
					Flow == null)
				{
					return false;
				}

				return true;
			}
		}
	}
}
