/*
 * Draws one UI object as a packing layer that holds a single mesh container, and exposes it to Lua
 * through a LuaTableUI built when Setup receives a LuaTask. SetGraphicPatterns stores the image
 * and a copy of its pattern IDs. SetPatternIndex maps an index to an ID and loads it into the
 * container, while GetMeshFromIndex builds a separate mesh for a collider. A click goes to the
 * owning LuaArrayUI when the object belongs to one, and otherwise to the object's own onClick in
 * Lua.
 */
using DalraDor;
using DalraDor.Script;
using DalraDor.Status;
using MoonSharp.Interpreter;
using System;
using UnityEngine;

namespace DalraDor.UI
{
	public class LuaObjectUI : IObjectUI, ILuaUI
	{
		public string Name { get; set; }

		public int ArrayIndex { get; protected set; } = -1;

		public LuaTask LuaTask { get; protected set; }

		public LuaTableUI LuaTable { get; protected set; }
		public Table Table { get { return LuaTable.Table; } }
		public LuaApiUI Api { get { return LuaTable.Api; } }
		public UIContainer ParentContainer { get; protected set; }
		public LuaContainerUI ParentLuaContainer { get; protected set; }
		public IArrayUI ParentArray { get; protected set; }

		private LuaUI uiAPI;


		public CsLayerBase BaseLayer { get { return MeshLayer; } }

		public CsLayerBase Layer { get { return MeshContainer; } }

		public GameObject CollisionGameObject { get { return MeshLayer.PackingImageGameObject.gameObject; } }

		AtxImage Image { get; set; }
		string ImageName;

		/// <summary>
		/// Starts empty, so index lookups return early or give null until SetGraphicPatterns runs.
		/// </summary>
		int[] PatternIDs = new int[] { };

		public CommonVisualStatusSet VisualStatusSet { get { return MeshLayer.VisualStatusSet; } }


		private CsGraphicMeshPacking MeshLayer;
		private CsGraphicMeshContainer MeshContainer;

		/// <summary>
		/// ID last passed to SetMesh; -1 until the first call.
		/// </summary>
		int currentID = -1;

		protected bool IsFocus = false;

		public LuaObjectUI(UIContainer parentContainer)
		{
			ParentContainer = parentContainer;
			ParentLuaContainer = parentContainer as LuaContainerUI;

			Initialize();
		}

		void Initialize()
		{
			MeshLayer = new CsGraphicMeshPacking();

			MeshContainer = new CsGraphicMeshContainer();
			MeshContainer.enableStencil = false;
			MeshContainer.UpdateStatus();

			// The container is put in mesh slot 0, child 0 of the packing layer; BaseLayer returns
			// the packing layer and Layer returns the container.
			int mesh_index = 0;
			int child_index = 0;
			MeshLayer.AddMesh(mesh_index, child_index, MeshContainer);
		}

		public void Update(float deltaTime)
		{
			var mesh = MeshContainer;
			// Status is refreshed only on frames where UpdateMotion reports a change.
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

		public void Dispose()
		{
			MeshLayer?.Dispose();
			MeshContainer?.Dispose();
			MeshLayer = null;
			MeshContainer = null;
		}

		public void SetParentArray(IArrayUI array, int index)
		{
			ParentArray = array;
			ArrayIndex = index;
		}

		public void SetParent(CsLayerBase parentLayer)
		{
			MeshLayer.SetParentLayer(parentLayer);
		}

		public void SetActive(bool isActive)
		{
			MeshLayer.SetStatusDisplay(isActive);
		}

		public void SetGraphicPatterns(IImageFileUI image, string name, int[] ids)
		{
			Image = image.ImageFile;
			ImageName = name;
			// Copies ids, so later changes to the caller's array do not alter the stored patterns.
			PatternIDs = new int[ids.Length];
			ids.CopyTo(PatternIDs, 0);
		}

		public void SetPatternIndex(int index)
		{
			// The unsigned cast rejects negative indexes and indexes past the end in one test: -1
			// becomes 4294967295.
			if ((uint)index >= PatternIDs.Length)
			{
				return;
			}
			var id = PatternIDs[index];
			SetMesh(id);
		}

		public Collider CreateCollider()
		{
			// Reuses a MeshCollider already on the collision object and gives it the mesh of
			// pattern 0, which is null when no patterns are set.
			var collider = CollisionGameObject.GetComponent<MeshCollider>();
			if (collider == null)
			{
				collider = CollisionGameObject.AddComponent<MeshCollider>();
			}
			var mesh = GetMeshFromIndex(0);
			collider.sharedMesh = mesh;
			collider.convex = true;
			collider.enabled = true;
			return collider;
		}

		public virtual void OnFocusEnter()
		{
			IsFocus = true;
		}

		public virtual void OnFocusLeave()
		{
			IsFocus = false;
		}

		public virtual void OnTouchDown()
		{
		}

		public virtual void OnTouchUp()
		{
		}

		public virtual void OnTouchMove(Vector2 deltaPos)
		{
		}

		public virtual void OnClick()
		{
			if (ParentArray is LuaArrayUI lua_array)
			{
				lua_array.Click(this);
			}
			else
			{
				// Without a Lua array parent, the click needs LuaTask to be set by Setup.
				LuaTask.Lua.CallAction(Table, "onClick", Array.Empty<object>());
			}
		}

		public Mesh GetMeshFromIndex(int index = 0)
		{
			if ((uint)index >= PatternIDs.Length)
			{
				return null;
			}
			var id = PatternIDs[index];
			return GetMesh(id);
		}







		private bool SetMesh(int id)
		{
			// currentID changes before ReadFile, so a later call with the same ID returns true
			// even when this read failed.
			if (currentID == id)
			{
				return true;
			}
			currentID = id;
			if (MeshContainer.ReadFile(Image, ImageName, id))
			{
				return true;
			}
			return false;
		}

		private Mesh GetMesh(int id)
		{
			// Returns null when the pattern cannot be loaded from the image.
			var image_info = new AtxFileInfoUnity(Image, ImageName, id, null, MeshContainer.positionMode);
			if (!image_info.Load())
			{
				return null;
			}
			return MeshContainer.CreateMesh(image_info);
		}
	}
}
