/*
 * Puts a CsColorPlane behind the Lua UI interface. The constructor builds the plane and computes
 * its first status, Update advances its motion each frame, and Setup with a LuaTask registers a
 * Lua table for the board. Size, parent layer and visibility calls go straight to the plane.
 * Pattern, collision, focus and touch calls do nothing, and no collider or parent array is
 * reported.
 */
using DalraDor.Script;
using DalraDor.Status;
using MoonSharp.Interpreter;
using UnityEngine;

namespace DalraDor.UI
{
	class LuaColorBoardUI : ILuaUI, IColorBoardUI
	{
		private LuaUI uiAPI;

#pragma warning disable 0649
		private CsColorPlane ColorPlane;
#pragma warning restore 0649

		public string Name { get; set; }

		public LuaTask LuaTask { get; protected set; }

		public LuaTableUI LuaTable { get; protected set; }

		public Table Table { get { return LuaTable.Table; } }

		public LuaApiUI Api { get { return LuaTable.Api; } }

		public UIContainer ParentContainer { get; protected set; }

		public LuaContainerUI ParentLuaContainer { get; protected set; }

		public CommonVisualStatusSet VisualStatusSet { get { return ColorPlane.VisualStatusSet; } }

		public CsLayerBase Layer { get { return ColorPlane; } }

		public IArrayUI ParentArray { get { return null; } }

		public int ArrayIndex { get { return 0; } }

		public CsLayerBase BaseLayer { get { return ColorPlane; } }

		public GameObject CollisionGameObject { get { return null; } }

		public LuaColorBoardUI(UIContainer parentContainer)
		{
			ParentContainer = parentContainer;
			ParentLuaContainer = parentContainer as LuaContainerUI;

			Initialize();
		}

		private void Initialize()
		{
			ColorPlane = new CsColorPlane();
			ColorPlane.UpdateStatus();
		}

		public void Update(float deltaTime)
		{
			var csObject = ColorPlane;

			// Status is recomputed only on frames where UpdateMotion reports a change.
			if(csObject.UpdateMotion(deltaTime))
			{
				csObject.UpdateStatus();
			}
		}

		/// <summary>
		/// Only a LuaTask is handled; with any other task type LuaTable stays unset.
		/// </summary>
		public void Setup(IScriptTask task)
		{
			switch(task)
			{
			case LuaTask luaTask:

				SetupLua(luaTask);

				break;
			}
		}

		private void SetupLua(LuaTask task)
		{
			// LuaTask must be set before LuaTableUI.Create, which reads it from this object.
			LuaTask = task;

			var lua = task.Lua;

			uiAPI = lua.uiApi;

			LuaTable = LuaTableUI.Create(this);
		}

		public void SetSize(Vector3 size)
		{
			ColorPlane.SetSize(size);
		}

		/// <summary>
		/// Dispose clears the plane, so no other method that uses it may be called afterwards; a
		/// second Dispose does nothing.
		/// </summary>
		public void Dispose()
		{
			ColorPlane?.Dispose();
			ColorPlane = null;
		}

		public void SetParent(CsLayerBase parentLayer)
		{
			ColorPlane.SetParentLayer(parentLayer);
		}

		public void SetActive(bool isActive)
		{
			ColorPlane.SetStatusDisplay(isActive);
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
