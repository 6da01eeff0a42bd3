/*
 * Keeps one UIManager per type name in a shared static table, creating a LuaUIManager the first
 * time "lua" is asked for. Each manager caches its loaded containers by name. Load builds a
 * container only when none is cached: the subclass supplies the JSON text and a fresh container,
 * the JSON is parsed, UIJsonParser fills a UIDefine, the define is set up and the script is
 * loaded. Only after all of that is the container cached. Errors from each stage are collected and
 * then logged together.
 */
using System;
using System.Collections.Generic;
using DalraDor.Utility;
using DalraDor.Script;
using DalraDor.Input;

namespace DalraDor.UI
{
	public abstract class UIManager : ErrorMessage
	{
		internal const string typeLua = "lua";


		public static Dictionary<string, UIManager> Managers { get; private set; } = new Dictionary<string, UIManager>();
		public static UIProcess Process { get; private set; } = new UIProcess();

		protected Dictionary<string, UIContainer> Containers { get; private set; } = new Dictionary<string, UIContainer>();

		private UIJsonParser Parser;


		/// <summary>
		/// The name is lowercased first, so "Lua" and "lua" give the same instance. An unknown name
		/// returns null and is not cached.
		/// </summary>
		public static UIManager GetManager(string typeName)
		{
			typeName = typeName.ToLower();

			if(Managers.TryGetValue(typeName, out var manager) == false)
			{
				if(typeName == typeLua)
				{
					manager = new LuaUIManager();
				}
				else
				{
					manager = null;
				}

				if(manager != null)
				{
					Managers[typeName] = manager;
				}
			}

			return manager;
		}

		public UIContainer this[string name]
		{
			get
			{
				return Containers.TryGetValue(name, out var container) ? container : null;
			}
		}

		internal virtual void Update(float deltaTime) { }
		internal virtual string LoadJsonFile(string name) { return null; }
		internal virtual UIContainer CreateContainer() { return null; }

		public void AddContainer(UIContainer container)
		{
			Containers[container.Name] = container;
		}

		public void RemoveContainer(UIContainer container)
		{
			Containers.Remove(container.Name);
		}

		public virtual bool Load(string name)
		{
			ClearError();

			if(SetupContainer(name) != null)
			{
				return true;
			}

			// エラーメッセージをログに表示する
			DalraDor.Log(CreateErrorMessage(name + " : UIのロード時にエラーが発生しました"));

			return false;
		}

		/// <summary>
		/// A cached container is returned as it is, so loading a name twice does not read its JSON
		/// again. Any failure after the container is created disposes it and returns null.
		/// </summary>
		private UIContainer SetupContainer(string name)
		{
			if (Containers.TryGetValue(name, out var container))
			{
				return container;
			}

			var jsonString = LoadJsonFile(name);
			if (string.IsNullOrEmpty(jsonString))
			{
				AddError(name + " : JSONファイルが読めません");
				return null;
			}

			var node = ParserJson.ParseJson(jsonString);
			if (node == null)
			{
				AddError(name + " : JSONデータの解析に失敗しました");
				return null;
			}

			container = CreateContainer();
			container.RootLayer.SetName("UI " + name + " : root");

			Parser = new UIJsonParser(this);
			if (Parser.LoadFromJson(container, node) == false)
			{
				AddError(Parser.Errors);
			}
			else
			{
				var define = Parser.uiDefine;
				if(define.Setup() == false)
				{
					AddError(define.Errors);
				}
				else if(container.LoadScript(name) == true)
				{
					container.OnLoaded();
					AddContainer(container);

					return container;
				}
			}

			container.Dispose();

			return null;
		}
	}
}
