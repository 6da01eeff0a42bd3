/*
 * Collects a screen's layout definition (image files, a layer tree, layer settings and four kinds
 * of objects) and then builds it into a UIContainer. The Add and Set methods only record entries.
 * Setup then loads files, creates and parents layers, and creates objects, in that order, so
 * objects can find both their images and their parent layers. Errors are collected through
 * ErrorMessage instead of thrown, and Setup reports success only when none were recorded.
 * AddSetupObject and AddSetupButton record and build a single object in one step.
 */
using System.Collections.Generic;

namespace DalraDor.UI
{
	public class UIDefine : ErrorMessage
	{
		// 初期セットアップ用
		public const string strFile = "file";
		public const string strLayerTree = "layerTree";
		public const string strLayer = "layer";
		public const string strObject = "object";
		public const string strButton = "button";
		public const string strColorBoard = "colorboard";
		public const string strSceneImage = "sceneimage";

		/// <summary>
		/// Kind of object being built, read by SetObject to choose the factory; SetupObjects and
		/// AddSetup set it before calling SetObject.
		/// </summary>
		private string currentObjectType;

		private Dictionary<string, string> Files = new Dictionary<string, string>();

		private Dictionary<string, string> LayerTrees = new Dictionary<string, string>();
		private Dictionary<string, UIParam> Layers = new Dictionary<string, UIParam>();

		private Dictionary<string, UIParam> Objects = new Dictionary<string, UIParam>();
		private Dictionary<string, UIParam> Buttons = new Dictionary<string, UIParam>();
		private Dictionary<string, UIParam> ColorBoards = new Dictionary<string, UIParam>();
		private Dictionary<string, UIParam> SceneImages = new Dictionary<string, UIParam>();

		private readonly UIContainer Container;
		private RootUILayer RootLayer => Container.RootLayer;

		public UIDefine(UIContainer container)
		{
			Container = container;
		}

		public bool Setup()
		{
			// Errors from an earlier run are cleared first; the later steps keep going past
			// errors, so one call collects all of them.
			ClearError();
			SetupFiles();
			SetupLayers();
			SetupObjects();
			return !IsError;
		}

		void SetupFiles()
		{
			foreach (var item in Files)
			{
				string name = item.Key;
				string file_name = item.Value;
				var image_file = Container.LoadFile(file_name);
				if (image_file == null)
				{
					AddError(file_name + " : ファイルが読めません");
					// A file that fails to load is reported and skipped; objects that name it
					// later fail in SetObjectParam.
					continue;
				}
				Container.AddImage(name, image_file);
			}
		}

		void SetupLayers()
		{
			foreach (var item in LayerTrees)
			{
				var layer_name = item.Key;
				var parent_name = item.Value;
				// RootLayer.AddLayer adds nothing when the name is taken or the parent name is not
				// yet registered, so a parent has to be registered before its children are
				// reached.
				var layer = Container.CreateLayer();
				layer.Name = layer_name;
				RootLayer.AddLayer(layer, layer_name, parent_name);
				// Example: container "title" and layer "menu" give "UI title : menu".
				var layer_view_name = "UI " + Container.Name + " : " + layer_name;
				layer.SetName(layer_view_name);
			}
			foreach (var item in Layers)
			{
				string name = item.Key;
				var param = item.Value;
				// Settings apply only to layers from the tree; an empty name resolves to the root
				// itself.
				var layer = RootLayer[name];
				if (layer == null)
				{
					AddError(name + " : このレイヤーはlayerTreeで定義されていません");
					continue;
				}
				param.SetStatus(layer.Layer.VisualStatusSet);
			}
		}

		void SetupObjects()
		{
			SetupObjects(strObject, Objects);
			SetupObjects(strButton, Buttons);
			SetupObjects(strColorBoard, ColorBoards);
			SetupObjects(strSceneImage, SceneImages);
		}

		void SetupObjects(string type, Dictionary<string, UIParam> dic)
		{
			currentObjectType = type;
			foreach (var item in dic)
			{
				string name = item.Key;
				UIParam param = item.Value;

				// An entry with children becomes an array of objects; any other entry becomes a
				// single object.
				if (param.existsChild)
				{
					SetObjects(name, param);
				}
				else
				{
					SetObject(name, param);
				}
			}
		}

		void SetObjects(string name, UIParam param)
		{
			int index = 0;
			var array = Container.CreateArray(name);
			foreach (var item in param.ChildParams)
			{
				// Example: "items" gives "items_0", "items_1". A child that cannot be created is
				// skipped but still advances index, so each later child keeps its own number in
				// its name and ArrayIndex.
				var child_name = string.Format("{0}_{1}", name, index);
				var _ui = SetObject(child_name, item);
				if (_ui == null)
				{
					AddError(child_name + " : この名前は既に使われています");
					index++;
					continue;
				}

				array.Add(_ui);
				_ui.SetParentArray(array, index);
				index++;
			}
		}

		IObjectUI SetObject(string name, UIParam param)
		{
			// The kind string chooses the factory; an unknown kind gives null, as a name already
			// in use does.
			var ui = (IObjectUI)(
				currentObjectType == strSceneImage ? Container.CreateSceneImage(name) :
				currentObjectType == strColorBoard ? Container.CreateColorBoard(name) :
				currentObjectType == strButton ? Container.CreateButton(name) :
				currentObjectType == strObject ? Container.CreateObject(name) : null
				);
			// Null on a duplicate name.
			if (ui == null) { return null; }

			ui.Name = name;
			// Example: kind "button" and name "ok" give "[button] ok".
			ui.BaseLayer.SetName("[" + currentObjectType + "] " + name);

			// The object is returned even when SetObjectParam records an error, so it stays
			// registered in the container.
			SetObjectParam(ui, param);
			CustomSetup(ui);
			return ui;
		}

		bool SetObjectParam(IObjectUI ui, UIParam param)
		{
			// A null FileName means no image; for LuaObjectUI the pattern list stays empty and
			// SetPatternIndex(0) does nothing.
			string file_name = param.FileName;
			if (file_name != null)
			{
				var image_file = Container.GetImage(file_name);
				if (image_file == null)
				{
					AddError(file_name + " : このファイルは定義されていません");
					return false;
				}

				if (image_file != null)
				{ 
					var ids = param.IDs;
					// Pattern IDs come from the param, and the image name comes from the loaded
					// file's BaseName.
					Container.SetImage(ui, image_file, image_file.BaseName, ids);
				}
			}

			{
				// 親レイヤーの設定
				var parent_name = param.ParentLayerName;
				// An unknown parent name makes this null, which is recorded as an error.
				var layer = RootLayer[parent_name];
				if (layer == null)
				{
					AddError(parent_name + " : このレイヤーはlayerTreeで定義されていません");
					return false;
				}
				// Parenting comes before selecting pattern 0, which loads the first pattern into
				// the object.
				ui.SetParent(layer.Layer);
				ui.SetPatternIndex(0);
			}
			{
				// ステータスを設定
				param.SetStatus(ui.VisualStatusSet);
			}

			// Only color boards take a size from the param.
			if (ui is LuaColorBoardUI board)
			{
				// ステータスの設定
				board.SetSize(param.Size);
			}

			return true;
		}

		void CustomSetup(IObjectUI ui)
		{
			bool isCollider = false;
			// Only buttons get a collision component.
			if (ui is IButtonUI)
			{
				isCollider = true;
			}

			if (isCollider)
			{
				CollisionComponentUI.Setup(ui).SetCollider();
			}
		}









		public void AddFile(string name, string filename)
		{
			// These record methods use Dictionary.Add, so a repeated name throws ArgumentException
			// instead of being recorded as an error.
			Files.Add(name, filename);
		}

		public void AddLayer(string name, string parentName)
		{
			LayerTrees.Add(name, parentName);
		}

		public void SetLayer(string name, UIParam param)
		{
			Layers.Add(name, param);
		}




		public void AddObject(string name, UIParam param)
		{
			Objects.Add(name, param);
		}

		public void AddButton(string name, UIParam param)
		{
			Buttons.Add(name, param);
		}

		public void AddColorBoard(string name, UIParam param)
		{
			ColorBoards.Add(name, param);
		}

		public void AddSceneImage(string name, UIParam param)
		{
			SceneImages.Add(name, param);
		}






		public IObjectUI AddSetupObject(string name, UIParam param)
		{
			return AddSetup(strObject, Objects, name, param);
		}
		public IObjectUI AddSetupButton(string name, UIParam param)
		{
			return AddSetup(strButton, Buttons, name, param);
		}

		IObjectUI AddSetup(
			string type,
			Dictionary<string, UIParam> objects,
			string name,
			UIParam param)
		{
			// Refuses a name already defined for this kind, then builds the object at once; the
			// param is recorded only when creation succeeded.
			if (objects.ContainsKey(name))
			{
				return null;
			}
			currentObjectType = type;
			var ui = SetObject(name, param);
			if (ui == null)
			{
				return null;
			}
			objects[name] = param;
			return ui;
		}
	}
}
