/*
 * Image object that turns an index into an image id through idMap and loads that image of File
 * into a CsGraphicMeshContainer. ChangeID converts the file name for the current language,
 * resolves the id and reloads only when the id has changed or a reload is forced. Initialize
 * resets currentId to -1 so its first ChangeID always loads. LoadImage and ChangeLanguage force a
 * reload and then relink the mesh, through ChangePlane, into a FeScriptObjectPlane's mesh packing.
 */
using System;
using System.Collections.Generic;
using DalraDor.Config;
using UnityEngine;

namespace DalraDor.Module.FeScript
{
	public class FeScriptObjectImage : FeScriptObjectCImage
	{
		/// <summary>
		/// This is a key into idMap, set by IDN or SetCurrentID, not the image id itself.
		/// </summary>
		protected int currentIdIndex;

		/// <summary>
		/// When true, ReadFile receives -1 in place of the resolved id.
		/// </summary>
		protected bool posMode;

		/// <summary>
		/// Set once any id mapping or current index is given; Initialize loads an image only when
		/// it is set.
		/// </summary>
		protected bool setInitIds;

		/// <summary>
		/// The constructor maps 0 to 31 onto themselves, so index 5 means id 5 until it is
		/// remapped.
		/// </summary>
		protected Dictionary<int, int> idMap = new Dictionary<int, int>();

		protected string File = "";

		/// <summary>
		/// Id of the last load; -1 means nothing is loaded yet.
		/// </summary>
		protected int currentId = -1;

		public FeScriptObjectImage(FeScriptObjectManager manager, int id)
			: base(manager, id)
		{
			objectType = ObjectType.IMAGE;
			for (int i = 0; i < 32; i++)
			{
				idMap.Add(i, i);
			}
		}

		~FeScriptObjectImage()
		{
		}

		public override void SetInitializeParam(List<InitializeHead> head, List<InitializeParam> param)
		{
			base.SetInitializeParam(head, param);
			for (int i = 0; i < head.Count && i < param.Count; i++)
			{
				// A head value of 65536 or more encodes an idMap key: 65539 sets idMap[3] to
				// paramInt. The continue skips the switch below.
				if ((int)head[i] >= 65536)
				{
					int key = (int)head[i] - 65536;
					if (idMap.ContainsKey(key))
					{
						idMap[key] = param[i].paramInt;
					}
					else
					{
						idMap.Add(key, param[i].paramInt);
					}
					setInitIds = true;
					continue;
				}
				switch (head[i])
				{
				case InitializeHead.FILE:
					File = param[i].paramString;
					// Records whether the name contains a language macro, so that ChangeLanguage
					// reloads it.
					containLangMacro = scriptPlayer.IsLangMacroInclude(File);
					break;
				case InitializeHead.IDN:
					currentIdIndex = param[i].paramInt;
					break;
				case InitializeHead.BTYPE:
					posMode = param[i].paramInt != 0;
					break;
				}
			}
		}

		public override void Initialize()
		{
			// An existing container is reused, for example when Clone calls Initialize again.
			// referenceId is the key the plane's mesh packing uses.
			if (csGraphic == null)
			{
				csGraphic = new CsGraphicMeshContainer();
				csGraphic.referenceId = base.objectID;
			}
			SetStencilNo();
			csObject = csGraphic;
			isAttachParent = false;
			SetPriority();
			currentId = -1;
			if (setInitIds)
			{
				ChangeID();
				ChangePlane();
				ApplyStatus();
			}
			CsGraphicMeshContainer mesh = GetMesh();
			if (mesh != null)
			{
				mesh.UpdateKeyName(finalObjectName);
				// Priority is truncated to an int for the rendering order.
				mesh.SetRenderingOrder((int)Priority);
			}
		}

		protected override void ChangePlane()
		{
			// Only a FeScriptObjectPlane can link the mesh; any other plane type is skipped by the
			// cast.
			if (Plane != null && csGraphic != null)
			{
				(Plane as FeScriptObjectPlane)?.LinkGraphic(csGraphic, Priority);
			}
		}

		public int GetCurrentID()
		{
			if (idMap.ContainsKey(currentIdIndex))
			{
				return idMap[currentIdIndex];
			}
			return -1;
		}

		public void SetCurrentID(int id, bool force = false)
		{
			currentIdIndex = id;
			ChangeID(force);
			setInitIds = true;
		}

		public void SetIDTable(int id, int no)
		{
			// Only while no ids have been set does this link to the plane and apply status. The
			// new mapping is not loaded until the next ChangeID.
			if (!setInitIds)
			{
				ChangePlane();
				ApplyStatus();
			}
			if (idMap.ContainsKey(id))
			{
				idMap[id] = no;
			}
			else
			{
				idMap.Add(id, no);
			}
			setInitIds = true;
		}

		public virtual bool ChangeID(bool force = false)
		{
			string text = scriptPlayer.ConvertLang(File);
			int currentID = GetCurrentID();
			// Example: index 2 maps to 7 and currentId is already 7, so the method returns false
			// unless force is set. If the index is missing, the resolved id is -1, which equals
			// the initial currentId.
			if (currentId != currentID || force)
			{
				CsGraphicMeshContainer mesh = GetMesh();
				if (mesh != null)
				{
					csGraphic.Invalidate(csGraphic.VisualStatusSet.Old);
					// The raw File is checked for a comma: such names go straight to
					// csGraphic.ReadFile, and other names are fetched as an AtxImage.
					if (File.IndexOf(',') >= 0)
					{
						csGraphic.ReadFile(text);
					}
					else
					{
						AtxImage image = scriptPlayer.GetImage(text);
						if (image != null)
						{
							mesh.SetStatusAttribute(imageAttribute);
							mesh.ReadFile(image, text, posMode ? (-1) : currentID);
							ResetImageSize();
						}
					}
					if (csGraphic != null)
					{
						csGraphic.Status.Color = Status.Color;
					}
					SetPriority();
					csGraphic.Invalidate(csGraphic.Status);
				}
				// Status is applied and currentId updated even without a mesh, so the same id is
				// not retried without force.
				ApplyStatus();
				currentId = currentID;
				return true;
			}
			return false;
		}

		public void LoadImage(string fileName)
		{
			File = fileName;
			containLangMacro = scriptPlayer.IsLangMacroInclude(File);
			// Forced, because the file changed even if the id did not.
			if (ChangeID(force: true))
			{
				ChangePlane();
			}
		}

		protected virtual void ResetImageSize()
		{
			CsGraphicMeshContainer mesh = GetMesh();
			if (!(mesh == null))
			{
				Size = new Vector2(mesh.boundingBox.width, mesh.boundingBox.height);
			}
		}

		public virtual bool GetAttribute(int id, out Rect rect, out int color)
		{
			rect = Rect.zero;
			color = 0;
			return false;
		}

		public bool Clone(FeScriptObjectImage src)
		{
			if (src == null)
			{
				return false;
			}
			base.Clone(src);
			// The map is copied, so later edits do not reach src; Initialize then reloads from the
			// copied state.
			idMap = new Dictionary<int, int>(src.idMap);
			File = src.File;
			containLangMacro = scriptPlayer.IsLangMacroInclude(File);
			currentIdIndex = src.currentIdIndex;
			setInitIds = src.setInitIds;
			Initialize();
			return true;
		}

		public override void Sleep()
		{
			base.Sleep();
		}

		public override void Resume()
		{
			base.Resume();
		}

		public override void ChangeLanguage()
		{
			base.ChangeLanguage();
			// Reloads when the name has a language macro or the language config asks for it.
			if (containLangMacro || SingletonClass<ConfigData>.Instance.Language.IsNeedReload(File))
			{
				if (ChangeID(force: true))
				{
					ChangePlane();
				}
			}
		}
	}
}
