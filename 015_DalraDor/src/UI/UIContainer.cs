/*
 * Base for a UI screen: it keeps named images, arrays and objects in dictionaries, with a single
 * Names map shared by arrays and objects, plus a root layer for their layer tree. Subclasses
 * supply the concrete types through the internal factory methods, all of which return null here.
 * Create refuses any name already in Names, while Get can fall back to the public Create methods
 * when isCreate is set. Dispose releases the container from UIManager.Process, disposes the layer
 * tree and every image, and clears the image map.
 */
using DalraDor.Status;
using System;
using System.Collections.Generic;

namespace DalraDor.UI
{
	public abstract class UIContainer
	{
		protected internal UIManager Manager;

		public string Name { get; protected set; }
		public bool IsActive { get; protected set; } = true;

		public int InputPriority { get; protected set; }

		// 定義情報
		public UIDefine UIDefine { get; internal set; }
		public UIParam DefaultParam { get; internal set; }

		protected Dictionary<string, object> Names = new Dictionary<string, object>();
		protected Dictionary<string, IImageFileUI> Images = new Dictionary<string, IImageFileUI>();
		protected Dictionary<string, IArrayUI> Arrays = new Dictionary<string, IArrayUI>();
		protected Dictionary<string, IObjectUI> Objects = new Dictionary<string, IObjectUI>();
		public RootUILayer RootLayer { get; private set; }


		public UIContainer(UIManager manager)
		{
			Manager = manager;
			// CreateRoot returns null in this class, so RootLayer stays null unless a subclass
			// overrides it, and SetActive and GetLayer then throw.
			RootLayer = CreateRoot();
		}

		public virtual void Dispose()
		{
			UIManager.Process.Release(this);
			RootLayer?.Dispose();
			RootLayer = null;

			foreach (var item in Images.Values)
			{
				item.Dispose();
			}
			Images.Clear();
		}

		public virtual void Update(float deltaTime)
		{
		}

		public virtual void SetActive(bool isActive)
		{
			// Repeating the current value does nothing; otherwise the display of the whole root
			// layer follows the flag.
			if (IsActive == isActive)
			{
				return;
			}

			IsActive = isActive;
			RootLayer.Status.IsDisplay = isActive;
		}

		public ILayerUI GetLayer(string name)
		{
			return RootLayer[name];
		}

		public object GetFromName(string name)
		{
			if (Names.TryGetValue(name, out var ui))
			{
				return ui;
			}
			return null;
		}

		public IEnumerable<CsLayerBase> GetAllLayers()
		{
			var list = new List<CsLayerBase>();
			// Collects the Layer of every object that implements ILuaUI; other objects are
			// skipped.
			foreach (var item in Objects)
			{
				if (item.Value is ILuaUI ui)
				{
					list.Add(ui.Layer);
				}
			}
			return list;
		}

		T Get<T>(string name, Dictionary<string, T> dic, Func<string, T> createFunc, bool isCreate)
		{
			T ui;
			// On a miss without isCreate this returns default(T), which is null here. With
			// isCreate, createFunc receives the name, and callers pass the public Create methods,
			// so the new item is also registered in Names and its dictionary.
			if (!dic.TryGetValue(name, out ui))
			{
				if (isCreate)
				{
					ui = createFunc(name);
				}
			}
			return ui;
		}

		T Create<T>(string name, Dictionary<string, T> dic, Func<T> createFunc) where T : class
		{
			// Names must be unique across arrays and objects together; a clash returns null and
			// nothing is created.
			if (Names.ContainsKey(name))
			{
				return default;
			}
			if (dic.ContainsKey(name))
			{
				return default;
			}

			var ui = createFunc();
			dic[name] = ui;
			Names[name] = ui;
			return ui;
		}




		// *************************************************
		// *
		// *	画像
		// *
		// *************************************************

		public bool AddImage(string name, IImageFileUI ui)
		{
			// Images have their own name space, apart from Names; a duplicate returns false and
			// keeps the first image.
			if (Images.ContainsKey(name))
			{
				return false;
			}
			Images[name] = ui;
			return true;
		}

		public IImageFileUI GetImage(string name)
		{
			return Get(name, Images, null, false);
		}





		// *************************************************
		// *
		// *	オブジェクト作成
		// *
		// *************************************************

		public IArrayUI CreateArray(string name)
		{
			return Create(name, Arrays, CreateArray);
		}

		public IArrayUI GetArray(string name, bool isCreate = false)
		{
			return Get<IArrayUI>(name, Arrays, CreateArray, isCreate);
		}

		public IObjectUI CreateObject(string name)
		{
			return Create(name, Objects, CreateObject);
		}

		public IObjectUI GetObject(string name, bool isCreate = false)
		{
			return Get<IObjectUI>(name, Objects, CreateObject, isCreate);
		}

		/// <summary>
		/// Buttons, color boards and scene images share the Objects dictionary with plain objects,
		/// so a name can be used by only one of these kinds.
		/// </summary>
		public IButtonUI CreateButton(string name)
		{
			return Create(name, Objects, CreateButton) as IButtonUI;
		}

		public IButtonUI GetButton(string name, bool isCreate = false)
		{
			// Get returns whatever is stored under the name, so the cast gives null when that item
			// is not a button.
			return Get<IObjectUI>(name, Objects, CreateButton, isCreate) as IButtonUI;
		}

		public IColorBoardUI CreateColorBoard(string name)
		{
			return Create(name, Objects, CreateColorBoard) as IColorBoardUI;
		}

		public IColorBoardUI GetColorBoard(string name, bool isCreate = false)
		{
			return Get<IObjectUI>(name, Objects, CreateColorBoard, isCreate) as IColorBoardUI;
		}

		public ISceneImageUI CreateSceneImage(string name)
		{
			return Create(name, Objects, CreateSceneImage) as ISceneImageUI;
		}

		public ISceneImageUI GetSceneImage(string name, bool isCreate = false)
		{
			return Get<IObjectUI>(name, Objects, CreateSceneImage, isCreate) as ISceneImageUI;
		}

		public void SetImage(IObjectUI ui, IImageFileUI image, string name, int[] ids)
		{
			ui.SetGraphicPatterns(image, name, ids);
		}

		internal virtual bool LoadScript(string name)
		{
			// Only records the name; the false return means no script was loaded, and subclasses
			// call this before loading their own.
			Name = name;
			return false;
		}

		internal virtual void OnLoaded()
		{
		}

		internal virtual IImageFileUI LoadFile(string name)
		{
			// Returns null when LoadImage fails, which UIDefine reports as an unreadable file.
			var image = new UIImageFile();
			if (image.LoadImage(name))
			{
				return image;
			}
			return null;
		}



		internal virtual RootUILayer CreateRoot()
		{
			return null;
		}

		internal virtual UILayer CreateLayer()
		{
			return null;
		}

		internal virtual IArrayUI CreateArray()
		{
			return null;
		}

		internal virtual IObjectUI CreateObject()
		{
			return null;
		}

		internal virtual IButtonUI CreateButton()
		{
			return null;
		}

		internal virtual IColorBoardUI CreateColorBoard()
		{
			return null;
		}

		internal virtual ISceneImageUI CreateSceneImage()
		{
			return null;
		}
	}
}
