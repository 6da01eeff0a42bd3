/*
 * Clickable image that keeps a hit rectangle in the shared button manager in step with its own
 * position, plane and size. It turns button status changes into script handler calls named after
 * the object. The rectangle comes from the SIZE parameters when they are set, or else from the
 * mesh bounding box, and is stored relative to the plane anchor. Status, motion, key-position and
 * plane-anchor changes recompute it at once, while size and ID changes only set a flag for Update.
 * A cursor point for key navigation is computed alongside it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DalraDor.Module.FeScript
{
	class FeScriptObjectButton : FeScriptObjectImage
	{
		public bool IsEnable { get; protected set; } = true;

		protected FeScriptButtonManager buttonManager;
		protected Vector3 planeAnchor = Vector3.zero;
		/// <summary>
		/// Set when the size or ID changes; Update recomputes the bounding box once and clears it.
		/// </summary>
		protected bool UpdateBoundingBox = false;
		/// <summary>
		/// Zero means no explicit size, so ChangeBoundingBox falls back to the mesh bounds.
		/// </summary>
		private Vector2 buttonSize = Vector2.zero;
		protected int keyBlockNo = -1;
		protected Vector2Int keyBlockPosition = new Vector2Int(-1, -1);
		public FeScriptObjectScroll2 attachScroll {get; private set;}
		/// <summary>
		/// Rect.zero means no clipping; any other value is reapplied after every bounding box
		/// change.
		/// </summary>
		protected Rect activeButtonArea = Rect.zero;
		/// <summary>
		/// Enabled state saved by Sleep for Resume.
		/// </summary>
		protected bool tmpEnable = false;
		/// <summary>
		/// The last computed hit rectangle relative to the plane anchor, which is the input to
		/// SetActiveButtonArea.
		/// </summary>
		protected Vector3 btnPosition;
		protected Vector2 btnSize;

		public FeScriptObjectButton(FeScriptObjectManager manager, int id)
			: base(manager, id)
		{
			buttonManager = manager.scriptPlayer.FesButtonManager;
			objectType = ObjectType.BUTTON;
		}

		/// <summary>
		/// Removes the button's hit area from the manager after the base disposal.
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();
			buttonManager.EraseButton(objectID);
		}

		public override void SetInitializeParam(List<InitializeHead> head, List<InitializeParam> param)
		{
			base.SetInitializeParam(head, param);
			for (int i = 0; i < head.Count && i < param.Count; ++i)
			{
				switch (head[i])
				{
					case InitializeHead.ENABLE:
						IsEnable = param[i].paramBool;
						break;
					case InitializeHead.SIZE:
						buttonSize = param[i].paramVector2;
						UpdateBoundingBox = true;
						break;
					case InitializeHead.SIZE2:
						// 名前から引っ張ってくる
						string name2;
						int id2;
						if (objectManager.GetFilenameAndID(param[i].paramString, out name2, out id2))
						{
							buttonSize = scriptPlayer.GetImageSize(name2, id2, false);
							UpdateBoundingBox = true;
						}
						break;
					case InitializeHead.KEYBLOCK:
						// The three ints are the block number, then x and y within the block.
						Vector3Int pos = param[i].paramInt3;
						keyBlockNo = pos.x;
						keyBlockPosition.x = pos.y;
						keyBlockPosition.y = pos.z;
						break;
				}
			}
		}

		public override void Initialize()
		{
			// Button order is the image priority plus a tenth of the plane priority, offset by
			// 1000 when registered. For example, Priority 30 on a plane of priority 20 registers
			// at 1032.
			float zorder = Priority;
			// 特殊条件
			if (Plane != null)
			{
				var p_plane = Plane as FeScriptObjectPlane;
				if (p_plane != null)
				{
					zorder = Priority + (float)p_plane.GetPriority() / 10;
				}
			}

			// ボタンに登録
			buttonManager.AddButton(objectID, finalObjectName, zorder + 1000, this);

			Enable(IsEnable);
			planeAnchor = GetPlaneAnchor();

			// The bounding box is computed after base.Initialize so that it sees the status and
			// graphic that step leaves behind.
			base.Initialize();

			// ボタンサイズ決定
			ChangeBoundingBox();
		}

		public override bool ChangeID(bool force = false)
		{
			if (base.ChangeID(force))
			{
				UpdateBoundingBox = true;
				return true;
			}
			return false;
		}

		public override void Update(float deltaTime)
		{
			if (UpdateBoundingBox)
			{
				ChangeBoundingBox();
				UpdateBoundingBox = false;
			}

			// プレーン値が途中で変更されていないか確認
			if (planeAnchor != GetPlaneAnchor())
			{
				// The anchor is cached so that a plane moved through its anchor after setup still
				// moves the hit area.
				planeAnchor = GetPlaneAnchor();
				ChangeBoundingBox();
			}
		}

		public override void ChangeButtonStatus(ButtonStatus status, InputTable.KEY key)
		{
			// Statuses with no case leave handler null, and then no handler is called.
			string handler = null;
			switch (status)
			{
				case ButtonStatus.Normal:
					handler = objectName + ".UNFOCUS";
					break;
				case ButtonStatus.Active:
					handler = objectName + ".FOCUS";
					break;
				case ButtonStatus.Push:
					handler = objectName + ".PUSH_L";
					break;
				case ButtonStatus.PushR:
					handler = objectName + ".PUSH_R";
					break;
				case ButtonStatus.Release:
					handler = objectName + ".RELEASE_L";
					break;
				case ButtonStatus.ReleaseR:
					handler = objectName + ".RELEASE_R";
					break;
				case ButtonStatus.Menu:
					handler = objectName + ".MENU";
					break;
				case ButtonStatus.PrePush:
					handler = objectName + ".PREPUSH";
					break;
			}
			if (handler != null)
			{
				objectManager.scriptPlayer.CallHandler(handler, this, this.objectDim, null, false);
			}
		}

		public override void ApplyStatus()
		{
			base.ApplyStatus();
			ChangeBoundingBox();
		}

		public override bool ApplyMotionStatus()
		{
			base.ApplyMotionStatus();
			ChangeBoundingBox();
			return true;
		}

		public override void SetKeyPosition(bool enable, int x, int y, int anc)
		{
			base.SetKeyPosition(enable, x, y, anc);
			ChangeBoundingBox();
		}

		protected virtual void ChangeBoundingBox()
		{
			// ボタンにアタッチ
			if (buttonManager == null)
			{
				return;
			}

			var p_plane = Plane as FeScriptObjectPlane;

			buttonManager.SetAttachPlane(objectID, p_plane);

			Vector3 planeanchor = (this.planeAnchor);
			planeanchor.z = 0;
			// For example, Position (100,50), Anchor (10,10) and plane anchor (20,0) give a hit
			// position of (70,40). The plane anchor's z is zeroed first, so only its x and y shift
			// the button.
			if (buttonSize != Vector2.zero)
			{
				// ボタンの位置プレーンの基準で設定
				Vector3 btnpos = (this.Status.Position - this.Status.Anchor) - planeanchor;
				buttonManager.SetPosition(objectID, btnpos);
				buttonManager.SetSize(objectID, buttonSize);
				btnPosition = btnpos;
				btnSize = buttonSize;
				// The cursor is computed without the plane offset, which GetCursorPosition adds
				// later. With no key position and a size of (40,20), the example above puts the
				// cursor at (110,50).
				btnpos = (this.Status.Position - this.Status.Anchor);
				if (enableKeyPosition)
				{
					// Anchor 1 offsets from the top-left corner and 2 from the left edge at
					// mid-height. Any other value subtracts the offset from the bottom-right
					// corner.
					switch (keyPositionAnchor)
					{
						case 1: // 左上
							this.cursorPosition.x = btnpos.x + keyPosition.x;
							this.cursorPosition.y = btnpos.y + keyPosition.y;
							break;
						case 2: // 左横
							this.cursorPosition.x = btnpos.x + keyPosition.x;
							this.cursorPosition.y = btnpos.y + (buttonSize.y / 2) + keyPosition.y;
							break;
						default: // 右下
							this.cursorPosition.x = btnpos.x + buttonSize.x - keyPosition.x;
							this.cursorPosition.y = btnpos.y + buttonSize.y - keyPosition.y;
							break;
					}
				}
				else
				{
					this.cursorPosition.x = btnpos.x + (buttonSize.x / 2);
					this.cursorPosition.y = btnpos.y + (buttonSize.y / 2);
				}
			}
			else if (csGraphic != null)
			{
				// 画像の大きさから正確に。
				var msh = GetMesh();
				// On the mesh path, the bounds offset is added to Position minus Anchor. The
				// cursor is found in bounds space and then moved by the same Position minus
				// Anchor.
				if (msh != null)
				{
					var bounds = msh.boundingBox;
					Vector2 bpos = Status.Position;
					Vector2 banc = Status.Anchor;
					bpos.x += bounds.x;
					bpos.y += bounds.y;
					bpos -= banc;
					btnPosition = bpos - (Vector2)planeanchor;
					btnSize = new Vector2(bounds.width, bounds.height);
					buttonManager.SetPosition(objectID, btnPosition);
					buttonManager.SetSize(objectID, btnSize);
					if (enableKeyPosition)
					{
						switch (keyPositionAnchor)
						{
							case 1: // 左上
								cursorPosition.x = bounds.xMin + keyPosition.x;
								cursorPosition.y = bounds.yMin + keyPosition.y;
								break;
							case 2: // 左横
								cursorPosition.x = bounds.xMin + keyPosition.x;
								cursorPosition.y = bounds.yMin + (bounds.height / 2) + keyPosition.y;
								break;
							default: // 右下
								cursorPosition.x = bounds.xMax - keyPosition.x;
								cursorPosition.y = bounds.yMax - keyPosition.y;
								break;
						}
					}
					else
					{
						cursorPosition.x = bounds.xMax - (bounds.width / 2);
						cursorPosition.y = bounds.yMax - (bounds.height / 2);
					}
					Vector3 offset = Status.Position - Status.Anchor;
					cursorPosition += (Vector2)offset;
				}
			}
			// 活動範囲の更新
			if (activeButtonArea != Rect.zero)
			{
				SetActiveButtonArea(activeButtonArea);
			}
		}

		/// <summary>
		/// Registers RectExtension.And of the area and the last computed rectangle as the hit area.
		/// The area is stored so that ChangeBoundingBox reapplies it after each move.
		/// </summary>
		public void SetActiveButtonArea(Rect area)
		{
			activeButtonArea = area;
			var button = new Rect(btnPosition, btnSize);
			button = RectExtension.And(activeButtonArea, button);
			buttonManager.SetPosition(objectID, button.position);
			buttonManager.SetSize(objectID, button.size);
		}

		public void Enable(bool enable)
		{
			this.IsEnable = enable;
			if (enable)
			{
				buttonManager.Enable(objectID);
			}
			else
			{
				buttonManager.Disable(objectID);
			}
		}

		public Vector3 GetPlaneAnchor()
		{
			var plane = Plane as FeScriptObjectPlane;
			if (plane != null)
			{
				return plane.Status.Anchor;
			}
			return Vector3.zero;
		}

		public void SetKeyBlock(int block, int x, int y)
		{
			keyBlockNo = block;
			keyBlockPosition.x = x;
			keyBlockPosition.y = y;
		}

		public void GetKeyBlock(out int block, out int x, out int y)
		{
			block = keyBlockNo;
			x = keyBlockPosition.x;
			y = keyBlockPosition.y;
		}

		public void AttachScroll(FeScriptObjectScroll2 scroll)
		{
			attachScroll = scroll;
		}
		
		/// <summary>
		/// Disables the hit area while asleep. Resume restores the saved state, which is false if
		/// Sleep was never called.
		/// </summary>
		public override void Sleep()
		{
			base.Sleep();
			tmpEnable = this.IsEnable;
			buttonManager.Disable(objectID);
		}
		
		public override void Resume()
		{
			base.Resume();
			this.IsEnable = tmpEnable;
			if (IsEnable)
			{
				buttonManager.Enable(objectID);
			}
			else
			{
				buttonManager.Disable(objectID);
			}
		}

		public override void ChangeLanguage()
		{
			base.ChangeLanguage();
		}
	}
}
