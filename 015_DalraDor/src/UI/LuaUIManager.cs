/*
 * Creates Lua containers, updates the active ones each frame, and reads layout definitions from
 * ".jsonc" files under "UI/" through the "LUA" file tag.
 */
using DalraDor.File;
using DalraDor.Script;
using System.Collections.Generic;

namespace DalraDor.UI
{
	public class LuaUIManager : UIManager
	{
		LuaManager luaManager;

		public LuaUIManager()
		{
			luaManager = SingletonClass<LuaManager>.Instance;
		}

		internal override void Update(float deltaTime)
		{
			base.Update(deltaTime);

			// Active containers are copied to a list first, because a container can remove itself
			// from Containers during its Update, and changing a dictionary while enumerating it
			// throws.
			var updateList = new List<LuaContainerUI>();
			foreach (var item in Containers)
			{
				// activeのコンテナだけ更新
				if (item.Value is LuaContainerUI lua_container
					&& lua_container.IsActive)
				{
					updateList.Add(lua_container);
				}
			}

			foreach (var item in updateList)
			{
				item.Update(deltaTime);
			}
		}

		internal override string LoadJsonFile(string name)
		{
			// Example: name "title" reads "UI/title.jsonc".
			var file_name = "UI/" + name + ".jsonc";

			var file = new FileTag("LUA", "");
			return file.ReadFile(file_name);
		}

		internal override UIContainer CreateContainer()
		{
			return new LuaContainerUI(this);
		}

	}
}
