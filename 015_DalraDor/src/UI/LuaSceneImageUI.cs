/*
 * Shows a whole image file through a single atlas texture layer and gets a Lua table once Setup
 * receives a LuaTask. It takes no part in arrays, patterns, collisions or input: those members do
 * nothing or return null or -1. As a result the pattern step of UIDefine has no effect on it.
 */
using UnityEngine;
using DalraDor.Script;
using DalraDor.Status;

namespace DalraDor.UI
{
	class LuaSceneImageUI : ILuaUI, ISceneImageUI
	{
		public string Name { get; set; }
		public LuaTask LuaTask { get; protected set; }
		public LuaTableUI LuaTable { get; protected set; }
		public IArrayUI ParentArray { get { return null; } }
		public int ArrayIndex { get { return -1; } }
		/// <summary>
		/// BaseLayer and Layer are the same texture layer, unlike LuaObjectUI, where they are the
		/// packing layer and its mesh container.
		/// </summary>
		public CsLayerBase BaseLayer { get { return Image; } }
		public CsLayerBase Layer { get { return Image; } }
		public GameObject CollisionGameObject { get { return null; } }
		public MoonSharp.Interpreter.Table Table { get { return LuaTable.Table; } }
		public LuaApiUI Api { get { return LuaTable.Api; } }
		private LuaUI uiAPI;
		public UIContainer ParentContainer { get; protected set; }
		public LuaContainerUI ParentLuaContainer { get; protected set; }
		public CommonVisualStatusSet VisualStatusSet { get { return Image.VisualStatusSet; } }

		CsGraphicAtrasTexture Image;

		public LuaSceneImageUI(UIContainer parentContainer)
		{
			ParentContainer = parentContainer;
			ParentLuaContainer = parentContainer as LuaContainerUI;

			Initialize();
		}

		void Initialize()
		{
			Image = new CsGraphicAtrasTexture();
			Image.UpdateStatus();
		}

		public void Update(float deltaTime)
		{
			var mesh = Image;
			// Status is refreshed only when UpdateMotion reports a change this frame.
			if (mesh.UpdateMotion(deltaTime))
			{
				mesh.UpdateStatus();
			}
		}

		public void Setup(IScriptTask task)
		{
			if (task is LuaTask lua_task)
			{
				SetupLua(lua_task);
			}
		}

		private void SetupLua(LuaTask task)
		{
			LuaTask = task;
			var lua = task.Lua;
			uiAPI = lua.uiApi;
			// テーブルのセットアップ
			LuaTable = LuaTableUI.Create(this);
		}

		public void SetFile(string fileName)
		{
			// The image is read by file name, not chosen from a pattern ID list.
			Image.ReadFile(fileName);
		}

		public void Dispose()
		{
			// Image is null afterwards, so SetParent, SetActive, SetFile or VisualStatusSet would
			// throw NullReferenceException.
			Image?.Dispose();
			Image = null;
		}

		public void SetParent(CsLayerBase parentLayer)
		{
			Image.SetParentLayer(parentLayer);
		}

		public void SetActive(bool isActive)
		{
			Image.SetStatusDisplay(isActive);
		}

		public void SetParentArray(IArrayUI array, int index)
		{
		}
		public void SetGraphicPatterns(IImageFileUI image, string name, int[] ids)
		{
		}
		public void SetPatternIndex(int index)
		{
		}
		public Collider CreateCollider()
		{
			return null;
		}
		public void OnFocusEnter()
		{
		}

		public void OnFocusLeave()
		{
		}

		public void OnTouchDown()
		{
		}

		public void OnTouchUp()
		{
		}

		public void OnTouchMove(Vector2 deltaPos)
		{
		}
	}
}
