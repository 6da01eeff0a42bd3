using System;
using System.Collections.Generic;
using DalraDor.Status;
using UnityEngine;

namespace DalraDor.Controller
{
	public class GraphicController : SingletonClass<GraphicController>
	{
		public void Initialize()
		{
		}

		private GraphicManager			graphicManager	= KeyManager< GraphicManager,CsGraphic >.Instance;

		#region "グラフィック全体に対する操作"

		/// <summary>
		/// グラフィックを消す
		/// </summary>
		/// <param name="graphic"></param>
		void ClearGraphic(CsGraphic graphic)
		{
			// A null graphic is ignored, so callers may pass the result of a lookup for a key that
			// was never created.
			if (graphic != null)
			{
				graphic.ClearGraphic();
				// The linked plane is looked up after the image is cleared so that it rebuilds its
				// list of linked graphics without this one's image; only a CsPlane is refreshed,
				// other plane kinds are left as they are.
				CsPlane plane = graphic.GetLinkPlane(false) as CsPlane;
				if (plane != null)
				{
					plane.UpdateLinkGraphic();
					plane.Invalidate();
				}
			}
		}

		/// <summary>
		/// 表示されているすべてのグラフィックのワンショットモーションを終了する
		/// たとえば、全部のキャラの入場を終わらせたい時
		/// </summary>
		public void TerminateOneshotMotion()
		{
			// Only graphics that hold at least one motion are touched, so graphics without motions
			// keep their current status untouched.
			foreach (CsGraphic graphic in graphicManager.Values)
			{
				if (graphic.GetMotionList().Count > 0)
				{
					graphic.TerminateOneshotMotion();
					// Applying the motion with a zero step after terminating pushes the final
					// motion values into the status before it is refreshed.
					graphic.UpdateMotion(0);
					graphic.UpdateStatus();
				}
			}
		}

		/// <summary>
		/// 表示されているすべてのグラフィックの継続モーションを終了します
		/// </summary>
		public void TerminateContinueMotion()
		{
			foreach (CsGraphic graphic in graphicManager.Values)
			{
				// Graphics whose motions include a loop are skipped, so looping motions keep
				// running through this call.
				if (graphic.IsIncludeLoop == false && graphic.GetMotionList().Count > 0)
				{
					// The first zero-step update settles the current frame before terminating; the
					// second applies the terminated end values, and only then are the motions
					// cleared so the final pose is not lost.
					graphic.UpdateMotion(0);
					graphic.TerminateMotion();
					graphic.UpdateMotion(0);
					graphic.ClearMotion();
					graphic.UpdateStatus();
				}
			}
		}

		/// <summary>
		/// すべて表示されているグラフィックの状態を強制的に更新します
		/// </summary>
		public void UpdateStatus()
		{
			foreach (CsGraphic graphic in graphicManager.Values)
			{
				graphic.UpdateStatus();
			}
		}

		/// <summary>
		/// グラフィックの状態を強制的に変更なしにします
		/// </summary>
		/// <param name="stay"></param>
		public void StayUpdateStatus(bool stay)
		{
			foreach (CsGraphic graphic in graphicManager.Values)
			{
				graphic.stayUpdate = stay;
			}
		}

		/// <summary>
		/// 表示されているすべてのワンショットモーションが終了しているか
		/// </summary>
		/// <returns></returns>
		public bool IsTerminateOneshotMotion()
		{
			// A graphic with a continuation motion counts as finished here, so waiting on this
			// result never blocks on motions that run on indefinitely. With no graphics at all the
			// result is true.
			foreach (CsGraphic graphic in graphicManager.Values)
			{
				if (!graphic.IsIncludeContinuation && !graphic.IsTerminateMotion)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// 表示されている継続モーションを持つグラフィックがあるか
		/// </summary>
		/// <returns></returns>
		public bool IsIncludeContinuationMotion()
		{
			foreach (CsGraphic graphic in graphicManager.Values)
			{
				if (graphic.IsIncludeContinuation)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// グラフィックを一時的に全て非表示にします
		/// </summary>
		/// <param name="hide"></param>
		public void TemporaryHideAll(bool hide)
		{
			foreach (CsGraphic graphic in graphicManager.Values)
			{
				graphic.TemporaryHide(hide);
			}
		}

		/// <summary>
		/// グラフィックを基準座標に設定した数値にします
		/// </summary>
		/// <param name="anchor"></param>
		public void InsertDefaultParam(string key, Vector3 anchor, Vector3 position)
		{
			// The key is used as given; a key with no graphic does nothing.
			CsGraphic graph = graphicManager[key];
			if (graph != null)
			{
				// The same array is reused for all three inserts, so each call must consume or
				// copy its contents before the next values are written.
				string[] param = new string[3];
				param[0] = "base";
				// Coordinates are cast to int, truncating toward zero: an anchor x of 12.9 becomes
				// "12" and -0.5 becomes "0".
				param[1] = ((int)anchor.x).ToString();
				param[2] = ((int)anchor.y).ToString();
				// Each insert goes to the top of the motion list, so the final order is pos, pri,
				// base, the reverse of the order written here.
				graph.InsertTopMotion(param);

				param[0] = "pri";
				param[1] = ((int)anchor.z).ToString();
				// The priority command takes a single value; the third slot is set to an empty
				// string instead of keeping the previous anchor y.
				param[2] = "";
				graph.InsertTopMotion(param);

				param[0] = "pos";
				param[1] = ((int)position.x).ToString();
				param[2] = ((int)position.y).ToString();
				graph.InsertTopMotion(param);
			}
		}

		/// <summary>
		/// 手動更新が要求されたグラフィックの状態を更新します
		/// </summary>
		public void Update()
		{
			foreach (CsGraphic key in graphicManager.Values)
			{
				GraphicVisualStatusSet vset = key.VisualStatusSet as GraphicVisualStatusSet;
				if(vset != null)
				{
					// The flag is cleared only after the update, so a status change requested
					// again during the update is also cleared.
					if (vset.IsManualUpdate)
					{
						key.UpdateStatus();
						vset.IsManualUpdate = false;
					}
				}
			}
		}

		/// <summary>
		/// 言語を変更
		/// </summary>
		public void ChangeLanguage()
		{
			global::DalraDor.Config.Language lang = SingletonClass<global::DalraDor.Config.ConfigData>.Instance.Language;
			foreach (CsGraphic graph in graphicManager.Values)
			{
				string key = graph.GetFilename();
				// Graphics without a file name, such as colour boxes, are left unchanged.
				if (key != null)
				{
					// Only files whose name contains a language macro or that the language
					// settings mark for reload are reloaded, to avoid reloading every image on a
					// language switch.
					if (lang.IsMacroInclude(key) || lang.IsNeedReload(key))
					{
						graph.ReloadFile();
						graph.UpdateStatus();
					}
				}
			}
		}

		/// <summary>
		/// 表示中のすべてのグラフィックが次のフレームで最初に行う「Invalidate」を行うよう通知します
		/// </summary>
		public void Invalidate()
		{
			foreach (CsGraphic graph in graphicManager.Values)
			{
				graph.Invalidate();
			}
		}

		#endregion

		#region 個別のコントロール

		/// <summary>
		/// 管理しているグラフィックをすべて消去します
		/// </summary>
		public void CommandRemoveAll()
		{
			// Keys are copied to an array first because CommandRemove deletes entries from the
			// manager, which would otherwise change the collection being enumerated.
			string[] keys = new string[graphicManager.Keys.Count];
			graphicManager.Keys.CopyTo(keys, 0);
			foreach (string key in keys)
			{
				CommandRemove(key);
			}
		}

		/// <summary>
		/// 管理しているグラフィックを消去します
		/// </summary>
		/// <param name="key"></param>
		public void CommandRemove(string key)
		{
			// Only CsGraphicAtrasTexture entries are disposed and removed; an entry of another
			// type under the key stays registered.
			CsGraphicAtrasTexture graphic = graphicManager[key] as CsGraphicAtrasTexture;
			if (graphic != null)
			{
				graphic.Dispose();
				graphicManager.Remove(key);
			}
		}

		/// <summary>
		/// グラフィックを作成します
		/// </summary>
		/// <param name="key"></param>
		/// <param name="screenMag"></param>
		public void CommandCreate(string key, float screenMag = 1)
		{
			// An existing texture graphic under the key is kept as it is, including its current
			// screen magnification; the screenMag argument is then ignored.
			if (graphicManager[key] is CsGraphicAtrasTexture)
			{
				return;
			}
			// 新規作成
			graphicManager[key] = new CsGraphicAtrasTexture();
			graphicManager[key].VisualStatusSet.Now.ScreenMag = screenMag;
		}

		/// <summary>
		/// 指定したタイプのグラフィックを全て消去します
		/// </summary>
		/// <param name="type"></param>
		public void CommandClearAll(GraphicType type)
		{
			foreach (string key in graphicManager.GetTypeKeys(type))
			{
				CommandClear(key);
			}
		}

		/// <summary>
		/// グラフィックの画像を消去します
		/// </summary>
		/// <param name="key"></param>
		public void CommandClear(string key)
		{
			CsGraphic graphic = graphicManager[key];
			this.ClearGraphic(graphic);
		}

		/// <summary>
		/// グラフィックの基準座標を設定します
		/// </summary>
		/// <param name="key"></param>
		/// <param name="position"></param>
		public void CommandBase(string key, Vector3 position)
		{
			CsGraphic graphic = graphicManager[key];
			if (graphic != null)
			{
				graphic.SetStatusAnchor(position);
			}
		}

		/// <summary>
		/// グラフィックの基準座標を設定します
		/// </summary>
		/// <param name="key"></param>
		/// <param name="position"></param>
		public void CommandBase(string key, VectorMask position)
		{
			CsGraphic graphic = graphicManager[key];
			if (graphic != null)
			{
				graphic.SetStatusAnchor(position);
			}
		}

		/// <summary>
		/// グラフィックの表示座標を設定します
		/// </summary>
		/// <param name="key"></param>
		/// <param name="position"></param>
		public void CommandPosition(string key, Vector3 position)
		{
			CsGraphic graphic = graphicManager[key];
			if (graphic != null)
			{
				graphic.SetStatusPosition(position);
			}
		}

		/// <summary>
		/// グラフィックの表示座標を設定します
		/// </summary>
		/// <param name="key"></param>
		/// <param name="position"></param>
		public void CommandPosition(string key, VectorMask position)
		{
			CsGraphic graphic = graphicManager[key];
			if (graphic != null)
			{
				graphic.SetStatusPosition(position);
			}
		}

		/// <summary>
		/// グラフィックの拡大率を設定します
		/// </summary>
		/// <param name="key"></param>
		/// <param name="scale"></param>
		public void CommandScale(string key, Vector3 scale)
		{
			CsGraphic graphic = graphicManager[key];
			if (graphic != null)
			{
				graphic.SetStatusScale(scale);
			}
		}

		/// <summary>
		/// グラフィックの拡大率を設定します
		/// </summary>
		/// <param name="key"></param>
		/// <param name="scale"></param>
		public void CommandScale(string key, VectorMask scale)
		{
			CsGraphic graphic = graphicManager[key];
			if (graphic != null)
			{
				graphic.SetStatusScale(scale);
			}
		}

		/// <summary>
		/// グラフィックのブレンド率を設定します
		/// </summary>
		/// <param name="key"></param>
		/// <param name="blendRatio"></param>
		public void CommandBlend(string key, float blendRatio)
		{
			CsGraphic graphic = graphicManager[key];
			if (graphic != null)
			{
				Color32 col = graphic.Status.Color;
				// blendRatio 0 gives alpha 0 and 1 gives 255; 0.5 gives 127 after truncation.
				// Mathf.Lerp clamps the ratio, so values outside 0..1 end at 0 or 255. The colour
				// channels are kept.
				col.a = (byte)Mathf.Lerp(0, 255, blendRatio);
				graphic.SetStatusColor(col);
			}
		}

		/// <summary>
		/// グラフィックの表示ON/OFFを行います
		/// </summary>
		/// <param name="key"></param>
		/// <param name="isDisplay"></param>
		public void CommandDisp(string key, bool isDisplay)
		{
			CsGraphic graphic = graphicManager[key];
			if (graphic != null)
			{
				graphic.SetStatusDisplay(isDisplay);
			}
		}

		/// <summary>
		/// 未実装
		/// </summary>
		/// <param name="key"></param>
		/// <param name="second"></param>
		public void CommandDelay(string key, float second)
		{
		}

		/// <summary>
		/// 未実装
		/// </summary>
		/// <param name="key"></param>
		/// <param name="param"></param>
		public void CommandGet(string key, string param)
		{
		}

		/// <summary>
		/// 未実装
		/// </summary>
		/// <param name="destinationKey"></param>
		/// <param name="sourceKey"></param>
		public void CommandClone(string destinationKey, string sourceKey)
		{
		}

		/// <summary>
		/// 現在の表示座標にオフセットを加えてシフトします
		/// </summary>
		/// <param name="key"></param>
		/// <param name="offsetPosition"></param>
		public void CommandShift(string key, Vector3 offsetPosition)
		{
			CsGraphic graphic = graphicManager[key];
			if (graphic != null)
			{
				graphic.SetStatusShift(offsetPosition);
			}
		}

		/// <summary>
		/// 現在の表示座標にオフセットを加えてシフトします
		/// </summary>
		/// <param name="key"></param>
		/// <param name="offsetPosition"></param>
		public void CommandShift(string key, VectorMask offsetPosition)
		{
			CsGraphic graphic = graphicManager[key];
			if (graphic != null)
			{
				graphic.SetStatusShift(offsetPosition);
			}
		}

		/// <summary>
		/// グラフィックのモーションを実行します
		/// </summary>
		/// <param name="key"></param>
		/// <param name="motionParam"></param>
		public void CommandMotion(string key, string motionParam)
		{
			CsGraphic graphic = graphicManager[key];
			if (graphic != null)
			{
				graphic.SetMotion(motionParam);
			}
		}

		/// <summary>
		/// グラフィックを指定のプレーンにリンクさせます
		/// </summary>
		/// <param name="key"></param>
		/// <param name="plkey"></param>
		public void CommandPl(string key, string plkey)
		{
			CsGraphic graphic = graphicManager[key];
			if (graphic != null)
			{
				// A null plane key unlinks the graphic from any plane.
				if (plkey == null)
				{
					// リンクを外す
					graphic.ResetLinkPlane();
				}
				else
				{
					// If linking fails the graphic is unlinked instead of staying attached to its
					// previous plane.
					if (!graphic.SetLinkPlane(plkey))
					{
						// 登録エラー時はリンクをリセット
						graphic.ResetLinkPlane();
					}
				}
			}
		}

		/// <summary>
		/// グラフィックのモーションを停止しモーションをクリアし最終描画を行います
		/// </summary>
		/// <param name="key"></param>
		public void CommandStop(string key)
		{
			CsGraphic graphic = graphicManager[key];
			if (graphic != null)
			{
				// Terminate, then a zero-step update so the end values are applied, before the
				// motions are cleared and the status is redrawn.
				graphic.TerminateMotion();
				graphic.UpdateMotion(0);
				graphic.ClearMotion();
				graphic.UpdateStatus();
			}
		}

		/// <summary>
		/// グラフィック描画をレイヤー描画に変更します
		/// </summary>
		/// <param name="key"></param>
		public void CommandTargetLayer3D(string key)
		{
			CsGraphic graphic = graphicManager[key];
			if (graphic != null)
			{
				graphic.SetTargetLayer3D();
			}
		}

		/// <summary>
		/// グラフィック描画をレイヤー描画に変更します
		/// </summary>
		/// <param name="key"></param>
		public void CommandTargetLayer2D(string key)
		{
			CsGraphic graphic = graphicManager[key];
			if (graphic != null)
			{
				graphic.SetTargetLayer2D();
			}
		}

		/// <summary>
		/// グラフィックを設定します
		/// </summary>
		/// <param name="key"></param>
		public void CommandLoad(string key, string fileName, ImageFlipAttribute attribute = null)
		{
			// A missing key, or an entry that is not a texture graphic, gets a new
			// CsGraphicAtrasTexture which replaces it under the key.
			CsGraphicAtrasTexture graphic = graphicManager[key] as CsGraphicAtrasTexture;
			if (graphic == null)
			{
				graphic = new CsGraphicAtrasTexture();
			}
			if (attribute == null)
			{
				attribute = new ImageFlipAttribute();
			}
			graphic.SetStatusFileName(fileName, attribute);
			// Graphics drawn on the 3D layer are not updated here; only the file name and flip
			// attribute are set.
			if (!graphic.IsTarget3D)
			{
				graphic.UpdateStatus();
			}
			// The graphic is stored after loading so a new graphic is registered only once its
			// file name is set.
			graphicManager[key] = graphic;
		}

		/// <summary>
		/// グラフィックのファイル名だけを設定します
		/// </summary>
		/// <param name="key"></param>
		public void CommandPreLoad(string key, string fileName, ImageFlipAttribute attribute = null)
		{
			// Same as CommandLoad but without the status update, so the image is not redrawn until
			// a later update.
			CsGraphicAtrasTexture graphic = graphicManager[key] as CsGraphicAtrasTexture;
			if (graphic == null)
			{
				graphic = new CsGraphicAtrasTexture();
			}
			if (attribute == null)
			{
				attribute = new ImageFlipAttribute();
			}
			graphic.SetStatusFileName(fileName, attribute);
			graphicManager[key] = graphic;
		}

		/// <summary>
		/// 指定色で矩形画像を作成します
		/// </summary>
		/// <param name="key"></param>
		/// <param name="color"></param>
		/// <param name="size"></param>
		public void CommandColorBox(string key, Color32 color, Vector2 size)
		{
			CsGraphicAtrasTexture graphic = graphicManager[key] as CsGraphicAtrasTexture;
			if (graphic == null)
			{
				graphic = new CsGraphicAtrasTexture();
			}
			graphic.SetStatusColorBox(color, size);
			graphicManager[key] = graphic;
		}

		/// <summary>
		/// グラフィックの色調整を設定します
		/// </summary>
		/// <param name="key"></param>
		/// <param name="tone"></param>
		public void CommandTone(string key, Color tone, bool reset)
		{
			CsGraphic graphic = graphicManager[key];
			if (graphic != null)
			{
				graphic.SetStatusTone(tone);
				// The reset flag is stored as the graphic's auto tone setting.
				graphic.enableAutoTone = reset;
			}
		}

		/// <summary>
		/// グラフィックの事前色調整を設定します
		/// </summary>
		/// <param name="key"></param>
		/// <param name="tone"></param>
		public void CommandPreTone(string key, Color tone)
		{
			CsGraphicAtrasTexture graphic = graphicManager[key] as CsGraphicAtrasTexture;
			if (graphic != null)
			{
				graphic.SetStatusTone(tone);
				// The tone is applied both as the current tone and as the pre-tone, so both hold
				// the same value afterwards.
				graphic.SetPreTone(tone);
			}
		}

		/// <summary>
		/// グラフィックのカラーモードを変更します
		/// </summary>
		/// <param name="key"></param>
		/// <param name="mode"></param>
		public void CommandMode(string key, CsGraphic.ColorMode mode)
		{
			CsGraphic graphic = graphicManager[key];
			if (graphic != null)
			{
				graphic.SetColorMode(mode);
				// Changing the colour mode needs the file reloaded for the new mode to take
				// effect.
				graphic.ReloadFile();
			}
		}

		/// <summary>
		/// グラフィックにブラーエフェクトを設定します
		/// </summary>
		/// <param name="key"></param>
		/// <param name="level"></param>
		public void CommandBlur(string key, float level)
		{
			CsGraphic graphic = graphicManager[key];
			if (graphic != null)
			{
				graphic.SetBlurLevel(level);
			}
		}

		/// <summary>
		/// グラフィックから属性情報を取り出します
		/// </summary>
		/// <param name="key"></param>
		/// <param name="id"></param>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <param name="width"></param>
		/// <param name="height"></param>
		/// <param name="color"></param>
		public void CommandAttr(string key, int id, out int x, out int y, out int width, out int height, out int color)
		{
			// All outputs start at zero, so a missing graphic or attribute id returns zeros
			// instead of failing.
			x = 0;
			y = 0;
			width = 0;
			height = 0;
			color = 0;
			CsGraphic graphic = graphicManager[key];
			if (graphic != null)
			{
				CsGraphic.AttributeInfo info = graphic.GetAttribute(id);
				if (info != null)
				{
					x = info.x;
					y = info.y;
					width = info.width;
					height = info.height;
					color = info.color;
				}
			}
		}

		/// <summary>
		/// グラフィックから属性情報を取り出します
		/// </summary>
		/// <param name="key"></param>
		/// <param name="id"></param>
		/// <param name="x"></param>
		/// <param name="y"></param>
		public void CommandAttpos(string key, int id, out int x, out int y)
		{
			x = 0;
			y = 0;
			CsGraphic graphic = graphicManager[key];
			if (graphic != null)
			{
				CsGraphic.AttributeInfo info = graphic.GetAttribute(id);
				if (info != null)
				{
					Vector2 graphicAnchorPoint;
					CsGraphicAtrasTexture gt = graphic as CsGraphicAtrasTexture;
					if (gt != null)
					{
						graphicAnchorPoint = gt.GetImageAnchor();
					}
					else
					{
						// Graphics that are not texture graphics use the anchor from their status,
						// dropping its z.
						graphicAnchorPoint = (Vector2)graphic.Status.Anchor;
					}
					Vector3 graphicPosition = graphic.Status.Position;

					// The attribute position is made relative to the image anchor and then moved
					// to the display position: attribute x 100, anchor 40, position 300 gives 360.
					// The sum is truncated to int.
					x = (int)(info.x - graphicAnchorPoint.x + graphicPosition.x);
					y = (int)(info.y - graphicAnchorPoint.y + graphicPosition.y);
				}
			}
		}
		#endregion

		#region "複数製コマンド"

		/// <summary>
		/// それぞれのキーのグラフィックを消去します
		/// </summary>
		/// <param name="keys"></param>
		public void CommandRemove(string[] keys)
		{
			foreach (string key in keys)
			{
				CommandRemove(key);
			}
		}

		/// <summary>
		/// それぞれのキーのグラフィックを消去します
		/// </summary>
		/// <param name="keys"></param>
		public void CommandClear(string[] keys)
		{
			foreach (string key in keys)
			{
				CommandClear(key);
			}
		}

		/// <summary>
		/// base コマンドを複数指定
		/// </summary>
		/// <param name="keys"></param>
		/// <param name="position"></param>
		public void CommandBase(string[] keys, Vector3 position)
		{
			foreach (string key in keys)
			{
				CommandBase(key, position);
			}
		}

		/// <summary>
		/// pos コマンドを複数指定
		/// </summary>
		/// <param name="keys"></param>
		/// <param name="position"></param>
		public void CommandPosition(string[] keys, Vector3 position)
		{
			foreach (string key in keys)
			{
				CommandPosition(key, position);
			}
		}

		/// <summary>
		///zoom コマンドを複数指定
		/// </summary>
		/// <param name="keys"></param>
		/// <param name="scale"></param>
		public void CommandScale(string[] keys, Vector3 scale)
		{
			foreach (string key in keys)
			{
				CommandScale(key, scale);
			}
		}

		/// <summary>
		/// blend コマンドを複数指定
		/// </summary>
		/// <param name="keys"></param>
		/// <param name="blendRatio"></param>
		public void CommandBlend(string[] keys, float blendRatio)
		{
			foreach (string key in keys)
			{
				CommandBlend(key, blendRatio);
			}
		}

		/// <summary>
		/// disp コマンドを複数指定
		/// </summary>
		/// <param name="keys"></param>
		/// <param name="isDisplay"></param>
		public void CommandDisp(string[] keys, bool isDisplay)
		{
			foreach (string key in keys)
			{
				CommandDisp(key, isDisplay);
			}
		}

		/// <summary>
		/// delay コマンドを複数指定
		/// </summary>
		/// <param name="keys"></param>
		/// <param name="second"></param>
		public void CommandDelay(string[] keys, float second)
		{
			foreach (string key in keys)
			{
				CommandDelay(key, second);
			}
		}

		/// <summary>
		/// shift コマンドを複数指定
		/// </summary>
		/// <param name="keys"></param>
		/// <param name="offsetPosition"></param>
		public void CommandShift(string[] keys, Vector3 offsetPosition)
		{
			foreach (string key in keys)
			{
				CommandShift(key, offsetPosition);
			}
		}

		/// <summary>
		/// motion コマンドを複数指定
		/// </summary>
		/// <param name="keys"></param>
		/// <param name="motionParam"></param>
		public void CommandMotion(string[] keys, string motionParam)
		{
			foreach (string key in keys)
			{
				CommandMotion(key, motionParam);
			}
		}

		/// <summary>
		/// pl コマンドを複数指定
		/// </summary>
		/// <param name="keys"></param>
		/// <param name="plkey"></param>
		public void CommandPl(string[] keys, string plkey)
		{
			foreach (string key in keys)
			{
				CommandPl(key, plkey);
			}
		}

		/// <summary>
		/// stop コマンドを複数指定
		/// </summary>
		/// <param name="keys"></param>
		public void CommandStop(string[] keys)
		{
			foreach (string key in keys)
			{
				CommandStop(key);
			}
		}

		/// <summary>
		/// tone コマンドを複数指定
		/// </summary>
		/// <param name="keys"></param>
		public void CommandTone(string[] keys, Color32 tone, bool reset)
		{
			foreach (string key in keys)
			{
				CommandTone(key, tone, reset);
			}
		}

		public void CommandMode(string[] keys, CsGraphic.ColorMode mode)
		{
			foreach (string key in keys)
			{
				CommandMode(key, mode);
			}
		}

		#endregion

	}

}
