using System.Collections.Generic;
using DalraDor.Motion;
using UnityEngine;

namespace DalraDor.Controller
{
	public class PlaneController : SingletonClass<PlaneController>
	{
		public void Initialize()
		{
		}

		private PlaneManager planeManager = KeyManager<PlaneManager, CsPlaneBase>.Instance;

		/// <summary>
		/// キーからプレーンを取得します
		/// </summary>
		/// <param name="key"></param>
		/// <returns></returns>
		public CsPlaneBase GetPlaneFromKey(string key)
		{
			// Planes that are not CsPlane, such as empty CsPlaneBase planes, come back as null
			// here even if the key exists.
			return planeManager[key] as CsPlane;
		}

		/// <summary>
		/// プレーンで管理しているグラフィックの映像を消去します
		/// </summary>
		/// <param name="plane"></param>
		void ClearPlane(CsPlaneBase plane)
		{
			if (plane != null)
			{
				// A null plane is ignored, so a lookup for an unknown key can be passed straight
				// in.
				plane.ClearPlane();
			}
		}

		#region "プレーン全体に対する操作"
		/// <summary>
		/// 表示されているすべてのプレーンのワンショットモーションを終了する
		/// 参照：GraphicController.TerminateOneshotMotion
		/// </summary>
		public void TerminateOneshotMotion()
		{
			foreach (CsPlaneBase plane in planeManager.Values)
			{
				// Planes without motions keep their status untouched; see
				// GraphicController.TerminateOneshotMotion for the order of steps.
				if (plane.GetMotionList().Count > 0)
				{
					plane.TerminateOneshotMotion();
					plane.UpdateMotion(0);
					plane.UpdateStatus();
				}
			}
		}

		/// <summary>
		/// 表示されているすべてのプレーンの継続モーションを終了します
		/// 参照：GraphicController.TerminateContinueMotion
		/// </summary>
		public void TerminateContinueMotion()
		{
			foreach (CsPlaneBase plane in planeManager.Values)
			{
				// Looping planes are skipped; the zero-step update before and after terminating
				// settles the current frame and then the end values before the motions are
				// cleared.
				if (plane.IsIncludeLoop == false && plane.GetMotionList().Count > 0)
				{
					plane.UpdateMotion(0);
					plane.TerminateMotion();
					plane.UpdateMotion(0);
					plane.ClearMotion();
					plane.UpdateStatus();
				}
			}
		}

		/// <summary>
		/// 表示されているすべてのワンショットモーションが終了しているか
		/// 参照：GraphicController.IsTerminateOneshotMotion
		/// </summary>
		/// <returns></returns>
		public bool IsTerminateOneshotMotion()
		{
			foreach (CsPlaneBase plane in planeManager.Values)
			{
				// Planes with continuation motions count as finished; with no planes the result is
				// true.
				if (!plane.IsIncludeContinuation && !plane.IsTerminateMotion)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// 表示されている継続モーションを持つプレーンがあるか
		/// 参照：GraphicController.IsIncludeContinuationMotion
		/// </summary>
		/// <returns></returns>
		public bool IsIncludeContinuationMotion()
		{
			foreach (CsPlaneBase plane in planeManager.Values)
			{
				if (plane.IsIncludeContinuation)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// 表示している全てのプレーンが次のフレームで最初に行う「Invalidate」を行うよう通知します
		/// 参照：GraphicController.Invalidate
		/// </summary>
		public void InvalidateAll()
		{
			foreach (CsPlaneBase plane in planeManager.Values)
			{
				// Only CsPlane instances are invalidated; other plane types are skipped.
				CsPlane p = plane as CsPlane;
				if (p != null)
				{
					p.Invalidate();
				}
			}
		}

		/// <summary>
		/// グラフィックを一時的に全て非表示にします
		/// </summary>
		/// <param name="hide"></param>
		public void TemporaryHideAll(bool hide)
		{
			foreach (CsPlaneBase plane in planeManager.Values)
			{
				plane.TemporaryHide(hide);
			}
		}

		/// <summary>
		/// グラフィックを基準座標に設定した数値にします
		/// </summary>
		/// <param name="anchor"></param>
		public void InsertDefaultParam(string key, Vector3 anchor, Vector3 position)
		{
			CsPlaneBase plane = planeManager[key];
			if (plane != null)
			{
				// The same array is reused for the three inserts, and each insert goes to the top,
				// so the final order is pos, pri, base. Values are truncated to int.
				string[] param = new string[3];
				param[0] = "base";
				param[1] = ((int)anchor.x).ToString();
				param[2] = ((int)anchor.y).ToString();
				plane.InsertTopMotion(param);

				param[0] = "pri";
				param[1] = ((int)anchor.z).ToString();
				param[2] = "";
				plane.InsertTopMotion(param);

				param[0] = "pos";
				param[1] = ((int)position.x).ToString();
				param[2] = ((int)position.y).ToString();
				plane.InsertTopMotion(param);
			}
		}

		/// <summary>
		/// 表示中のムービーが読み込み完了しているか
		/// </summary>
		/// <returns></returns>
		public bool IsVideoLoaded()
		{
			bool ret = true;
			foreach (CsPlaneBase plane in planeManager.Values)
			{
				CsVideoPlane vp = plane as CsVideoPlane;
				// Returns false as soon as any video plane is not yet prepared; with no video
				// planes the result is true.
				if (vp != null && !vp.IsPrepared())
				{
					ret = false;
					break;
				}
			}
			return ret;
		}

		/// <summary>
		/// 表示中のムービーが再生を開始しているか
		/// </summary>
		/// <returns></returns>
		public bool IsVideoPlay()
		{
			bool ret = true;
			foreach (CsPlaneBase plane in planeManager.Values)
			{
				CsVideoPlane vp = plane as CsVideoPlane;
				if (vp != null)
				{
					// A video plane that is marked as playing but whose play time has not yet
					// passed zero counts as not started; planes not marked as playing are ignored.
					if (vp.isPlay && vp.GetPlayTime() <= 0)
					{
						ret = false;
						break;
					}
				}
			}
			return ret;
		}
		#endregion

		#region "プレーンを個別に操作するコントローラー"
		/// <summary>
		/// 作成してあるプレーンをすべて消去します
		/// </summary>
		public void CommandRemoveAll()
		{
			// Removal walks the layer list of plane layers instead of the manager, so plane layers
			// are disposed even if they are not CsPlane; only CsPlane ones are unregistered from
			// the manager.
			foreach (CsLayerBase layer in CsLayerId.GetLayerList(LayerType.Plane))
			{
				CsPlane plane = layer as CsPlane;
				if (plane != null)
				{
					planeManager.Remove(plane);
				}
				layer.Dispose();
			}
		}

		/// <summary>
		/// プレーンを消去します
		/// </summary>
		/// <param name="key"></param>
		public void CommandRemove(string key)
		{
			CsPlaneBase plane = planeManager[key];
			if (plane != null)
			{
				planeManager.Remove(plane);
				plane.Dispose();
			}
		}

		/// <summary>
		/// プレーンを作成します
		/// 同じキーのプレーンが既にあれば基本情報を引き継ぎます
		/// </summary>
		/// <param name="key"></param>
		/// <param name="vramPosition"></param>
		/// <param name="size"></param>
		public void CommandCreate(string key, Vector2Int vramPosition, Vector2Int size, float screenMag = 1)
		{
			// 引き継ぎ用のプレーン
			CsPlaneBase oldPlane = null;
			if (planeManager.ContainsKey(key))
			{
				oldPlane = planeManager[key];
			}

			// 新規作成
			CsPlane new_plane = null;
			// A new plane always replaces the entry, even if one with the same key exists.
			new_plane = new CsPlane();
			new_plane.SetVramPosition(vramPosition, size);
			new_plane.VisualStatusSet.Now.ScreenMag = screenMag;
			// The new plane is registered before the status copy, and the old one is disposed only
			// after its status has been copied.
			planeManager[key] = new_plane;

			// 以前の値で基本情報を引き継ぐ
			if (oldPlane != null)
			{
				new_plane.CopyStatus(oldPlane);
				oldPlane.Dispose();
			}
		}

		public void CommandCreateEmpty(string key)
		{
			// 引き継ぎ用のプレーン
			CsPlaneBase oldPlane = null;
			if (planeManager.ContainsKey(key))
			{
				oldPlane = planeManager[key];
			}

			// 新規作成
			CsPlaneBase new_plane = null;
			new_plane = new CsPlaneBase();
			// A bare CsPlaneBase gets a layer id here, since it has no vram position to set one
			// up.
			new_plane.MakeLayerId();
			planeManager[key] = new_plane;

			// 以前の値で基本情報を引き継ぐ
			if (oldPlane != null)
			{
				// The old plane's status is copied before it is disposed, so the copy must not
				// read from a disposed plane.
				new_plane.CopyStatus(oldPlane);
				oldPlane.Dispose();
			}
		}

		/// <summary>
		/// プレーンに描かれているグラフィックを消去します
		/// </summary>
		public void CommandClearAll()
		{
			foreach (CsPlaneBase plane in planeManager.Values)
			{
				this.ClearPlane(plane);
			}
		}

		/// <summary>
		/// プレーンに描かれているグラフィックを消去します
		/// </summary>
		/// <param name="key"></param>
		public void CommandClear(string key)
		{
			CsPlaneBase plane = planeManager[key];
			this.ClearPlane(plane);
		}

		/// <summary>
		/// プレーンの基準座標を設定します
		/// </summary>
		/// <param name="key"></param>
		/// <param name="position"></param>
		public void CommandBase(string key, Vector3 position)
		{
			CsPlaneBase plane = planeManager[key];
			if (plane != null)
			{
				plane.SetStatusAnchor(position);
			}
		}

		/// <summary>
		/// プレーンの基準座標を設定します
		/// </summary>
		/// <param name="key"></param>
		/// <param name="position"></param>
		public void CommandBase(string key, VectorMask position)
		{
			CsPlaneBase plane = planeManager[key];
			if (plane != null)
			{
				plane.SetStatusAnchor(position);
			}
		}

		/// <summary>
		/// プレーンの表示座標を設定します
		/// </summary>
		/// <param name="key"></param>
		/// <param name="position"></param>
		public void CommandPosition(string key, Vector3 position)
		{
			CsPlaneBase plane = planeManager[key];
			if (plane != null)
			{
				plane.SetStatusPosition(position);
			}
		}

		/// <summary>
		/// プレーンの表示座標を設定します
		/// </summary>
		/// <param name="key"></param>
		/// <param name="position"></param>
		public void CommandPosition(string key, VectorMask position)
		{
			CsPlaneBase plane = planeManager[key];
			if (plane != null)
			{
				plane.SetStatusPosition(position);
			}
		}

		/// <summary>
		/// プレーンの拡大率を設定します
		/// </summary>
		/// <param name="key"></param>
		/// <param name="scale"></param>
		public void CommandScale(string key, Vector3 scale)
		{
			CsPlaneBase plane = planeManager[key];
			if (plane != null)
			{
				plane.SetStatusScale(scale);
			}
		}

		/// <summary>
		/// プレーンの拡大率を設定します
		/// </summary>
		/// <param name="key"></param>
		/// <param name="scale"></param>
		public void CommandScale(string key, VectorMask scale)
		{
			CsPlaneBase plane = planeManager[key];
			if (plane != null)
			{
				plane.SetStatusScale(scale);
			}
		}

		/// <summary>
		/// プレーンのブレンドを設定します
		/// </summary>
		/// <param name="key"></param>
		/// <param name="blendRatio"></param>
		public void CommandBlend(string key, float blendRatio)
		{
			CsPlaneBase plane = planeManager[key];
			if (plane != null)
			{
				Color32 col = plane.Status.Color;
				// blendRatio 0 gives alpha 0 and 1 gives 255; 0.5 gives 127 after truncation.
				// Mathf.Lerp clamps the ratio. Colour channels are kept.
				col.a = (byte)Mathf.Lerp(0, 255, blendRatio);
				plane.SetStatusColor(col);
			}
		}

		/// <summary>
		/// プレーンの表示を切り替えます
		/// </summary>
		/// <param name="key"></param>
		/// <param name="isDisplay"></param>
		public void CommandDisp(string key, bool isDisplay)
		{
			CsPlaneBase plane = planeManager[key];
			if (plane != null)
			{
				plane.SetStatusDisplay(isDisplay);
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
			CsPlaneBase plane = planeManager[key];
			if (plane != null)
			{
				plane.SetStatusShift(offsetPosition);
			}
		}

		/// <summary>
		/// 現在の表示座標にオフセットを加えてシフトします
		/// </summary>
		/// <param name="key"></param>
		/// <param name="offsetPosition"></param>
		public void CommandShift(string key, VectorMask offsetPosition)
		{
			CsPlaneBase plane = planeManager[key];
			if (plane != null)
			{
				plane.SetStatusShift(offsetPosition);
			}
		}

		/// <summary>
		/// プレーンのモーションを実行します
		/// </summary>
		/// <param name="key"></param>
		/// <param name="motionParam"></param>
		public void CommandMotion(string key, string motionParam)
		{
			CsPlaneBase plane = planeManager[key];
			if (plane != null)
			{
				plane.SetMotion(motionParam);
			}
		}

		/// <summary>
		/// プレーンのモーションを停止しモーションをクリアし最終描画を行います
		/// </summary>
		/// <param name="key"></param>
		public void CommandStop(string key)
		{
			CsPlaneBase plane = planeManager[key];
			if (plane != null)
			{
				// Terminate, then a zero-step update so the end values are applied, before the
				// motions are cleared and the status is redrawn.
				plane.TerminateMotion();
				plane.UpdateMotion(0);
				plane.ClearMotion();
				plane.UpdateStatus();
			}
		}

		/// <summary>
		/// ラスター効果をかけます
		/// </summary>
		/// <param name="key"></param>
		/// <param name="enable"></param>
		/// <param name="horizontal"></param> 
		/// <param name="raster"></param>
		/// <param name="cycle"></param>
		/// <param name="speed"></param>
		public void CommandRaster(string key, bool enable, bool horizontal, float raster, float cycle, float speed)
		{
			// Raster effects apply only to CsPlane; other plane types under the key are ignored.
			CsPlane plane = planeManager[key] as CsPlane;
			if (plane != null)
			{
				plane.Raster(enable, horizontal, raster, cycle, speed);
			}
		}

		/// <summary>
		/// ラスター効果をかけます
		/// </summary>
		/// <param name="key"></param>
		/// <param name="time"></param>
		/// <param name="raster"></param>
		/// <param name="cycle"></param>
		/// <param name="speed"></param>
		public void CommandRasterFade(string key, float time, float raster, float cycle, float speed)
		{
			CsPlane plane = planeManager[key] as CsPlane;
			if (plane != null)
			{
				plane.RasterFade(time, raster, cycle, speed);
			}
		}

		/// <summary>
		/// プレーン描画をレイヤー描画に変更します
		/// </summary>
		/// <param name="key"></param>
		public void CommandTargetLayer3D(string key)
		{
			CsPlaneBase plane = planeManager[key];
			if (plane != null)
			{
				plane.SetTargetLayer3D();
			}
		}

		/// <summary>
		/// プレーン描画をレイヤー描画に変更します
		/// </summary>
		/// <param name="key"></param>
		public void CommandTargetLayer2D(string key)
		{
			CsPlaneBase plane = planeManager[key];
			if (plane != null)
			{
				plane.SetTargetLayer2D();
			}
		}

		/// <summary>
		/// カメラの映像を表示するプレーンを作成します
		/// </summary>
		/// <param name="key"></param>
		/// <param name="cameraIndex"></param>
		public void CommandCameraPlane(string key, int cameraIndex)
		{
			CameraManager cameraManager = KeyManager<CameraManager, CsCamera>.Instance;
			// The camera index is turned into the camera manager's key; only CsRenderCamera
			// cameras can feed a plane, others leave the existing plane untouched.
			string cameraKey = cameraManager.GetKeyString(cameraIndex);

			CsRenderCamera cam = cameraManager[cameraKey] as CsRenderCamera;
			if (cam == null)
			{
				return;
			}
			CsRenderTexturePlane plane = new CsRenderTexturePlane();
			// The camera's render texture is shown at a fixed size of 1980 by 1080, not at the
			// camera texture's own size.
			plane.SetTexture(cam.RenderTexture, Vector2Int.zero, new Vector2Int(1980, 1080));
			// ReplacePlane is used so the camera plane takes the key from any earlier plane.
			planeManager.ReplacePlane(key, plane);
		}

		/// <summary>
		/// 指定のサイズ色でプレーンを作成します
		/// </summary>
		/// <param name="key"></param>
		/// <param name="size"></param>
		/// <param name="color"></param>
		public void CommandColorPlane(string key, Vector2 size, Color32 color, float screenMag = 1)
		{
			CsColorPlane plane = null;
			CsLayerBase[] links = null;
			List<CsMotion> motions = null;

			// The size is multiplied by screenMag: size 640 by 360 with screenMag 2 becomes 1280
			// by 720.
			size.x *= screenMag;
			size.y *= screenMag;

			// An existing colour plane under the key is reused, keeping its links and motions;
			// only size, colour and magnification change.
			plane = planeManager[key] as CsColorPlane;
			if (plane == null)
			{
				// 引き継ぎ情報を拾う
				if (planeManager.ContainsKey(key))
				{
					CsLayerBase oldData = planeManager[key];
					if (oldData != null)
					{
						// リンクしているグラフィックをセーブ
						if (oldData.InnerLayers.Count > 0)
						{
							// Linked graphics are copied into an array before CommandRemove
							// disposes the old plane, so they can be relinked to the new one.
							links = new CsLayerBase[oldData.InnerLayers.Count];
							oldData.InnerLayers.CopyTo(links);
						}

						// モーション情報を取っておく
						motions = oldData.GetMotionList();
					}
				}
				// 前のを消す
				CommandRemove(key);

				// 新規作成
				plane = new CsColorPlane();
				// The new plane is registered before motions and links are carried over, so
				// relinking finds it under the key.
				planeManager[key] = plane;

				// 引き継ぎ情報があれば引き継いでおく
				if (motions != null)
				{
					plane.InsertMotionList(motions);
					// Carried-over motions have their terminated state cleared so they run again
					// on the new plane.
					plane.ClearMotionTerminate();
				}
				plane.UpdateKeyName(key != null ? key : "");
			}
			plane.SetSize(size);
			plane.SetStatusColor(color);
			plane.VisualStatusSet.Now.ScreenMag = screenMag;

			CsLayerSet lset = KeyManager<LayerSetManager, CsLayerSet>.Instance.DefaultVisual2DLayerSet;
			CsLayer root = lset.RootLayer;
			// The plane is always reparented to the root of the default 2D layer set, even when it
			// was reused.
			plane.SetParentLayer(root);
			if (links != null)
			{
				foreach (CsLayerBase link in links)
				{
					CsGraphic graphic = link as CsGraphic;
					if (graphic != null)
					{
						// Only CsGraphic entries among the old inner layers are relinked; other
						// layers are dropped.
						graphic.SetLinkPlane(plane);
					}
				}
			}
		}

		/// <summary>
		/// 指定の動画を表示するプレーンを作成します
		/// </summary>
		/// <param name="key"></param>
		/// <param name="moviefile"></param>
		public void CommandVideoPlane(string key, string moviefile)
		{
			CsVideoPlane plane = null;
			CsLayerBase[] links = null;
			List<CsMotion> motions = null;

			// 引き継ぎ情報を拾う
			if (planeManager.ContainsKey(key))
			{
				// Unlike the colour plane, a video plane is always rebuilt, even if the key
				// already holds a video plane.
				CsLayerBase oldData = planeManager[key];
				if (oldData != null)
				{
					// リンクしているグラフィックをセーブ
					if (oldData.InnerLayers.Count > 0)
					{
						links = new CsLayerBase[oldData.InnerLayers.Count];
						oldData.InnerLayers.CopyTo(links);
					}

					// モーション情報を取っておく
					motions = oldData.GetMotionList();
				}
			}
			// 前のを消す
			CommandRemove(key);

			// 新規作成
			plane = new CsVideoPlane();
			plane.UpdateKeyName(key != null ? key : "");
			planeManager[key] = plane;

			// 引き継ぎ情報があれば引き継いでおく
			if (motions != null)
			{
				plane.InsertMotionList(motions);
				// Carried-over motions have their terminated state cleared so they run again on
				// the new plane.
				plane.ClearMotionTerminate();
			}

			// 動画ファイルを指定しておく
			if (!SingletonClass<global::DalraDor.Config.ConfigData>.Instance.Effect.SkipScreenEffect)
			{
				// When screen effects are skipped, no video is set and no mixer is attached, so
				// the plane shows nothing; IsVideoLoaded and IsVideoPlay still look at it.
				plane.SetVideo(moviefile);

				// ミキサーに接続
				plane.AttachMixer("se");
			}

			CsLayerSet lset = KeyManager<LayerSetManager, CsLayerSet>.Instance.DefaultVisual2DLayerSet;
			CsLayer root = lset.RootLayer;
			// The plane goes under the root of the default 2D layer set, then old linked graphics
			// are relinked to it.
			plane.SetParentLayer(root);
			if (links != null)
			{
				foreach (CsLayerBase link in links)
				{
					CsGraphic graphic = link as CsGraphic;
					if (graphic != null)
					{
						graphic.SetLinkPlane(plane);
					}
				}
			}
		}

		/// <summary>
		/// プレーンに読み込まれているマスクを設定します
		/// </summary>
		/// <param name="key"></param>
		/// <param name="maskname"></param>
		public void CommandPlaneMask(string key, string maskname)
		{
			CsPlaneBase plane = planeManager[key];
			if (plane == null)
			{
				return;
			}
			plane.SetMask(maskname);
		}

		/// <summary>
		/// 未実装
		/// </summary>
		/// <param name="key"></param>
		public void CommandRectPlane(string key)
		{
		}

		/// <summary>
		/// 未実装
		/// </summary>
		/// <param name="key"></param>
		public void CommandRepeatPlane(string key)
		{
		}

		/// <summary>
		/// 画面キャプチャプレーンを作成します
		/// </summary>
		/// <param name="key"></param>
		public void CommandCapturePlane(string key, float screenMag = 1)
		{
			CsCapturePlane plane = null;
			CsLayerBase[] links = null;
			List<CsMotion> motions = null;

			// 引き継ぎ情報を拾う
			if (planeManager[key] != null)
			{
				// This branch runs only when the key already holds a plane; its links and motions
				// are carried over and it is removed before the new plane is made.
				if (planeManager.ContainsKey(key))
				{
					CsLayerBase oldData = planeManager[key];
					if (oldData != null)
					{
						// リンクしているグラフィックをセーブ
						if (oldData.InnerLayers.Count > 0)
						{
							links = new CsLayerBase[oldData.InnerLayers.Count];
							oldData.InnerLayers.CopyTo(links);
						}

						// モーション情報を取っておく
						motions = oldData.GetMotionList();
					}
				}
				// 前のを消す
				CommandRemove(key);
			}
			// 新規作成
			plane = new CsCapturePlane();
			// The capture is made in normal render mode before the plane is registered.
			plane.MakeCapture(CsCapturePlane.RenderMode.Normal);
			planeManager[key] = plane;

			// 引き継ぎ情報があれば引き継いでおく
			if (motions != null)
			{
				plane.InsertMotionList(motions);
				// Carried-over motions have their terminated state cleared so they run again on
				// the new plane.
				plane.ClearMotionTerminate();
			}

			plane.UpdateKeyName(key != null ? key : "");
			plane.VisualStatusSet.Now.ScreenMag = screenMag;
			CsLayerSet lset = KeyManager<LayerSetManager, CsLayerSet>.Instance.DefaultVisual2DLayerSet;
			CsLayer root = lset.RootLayer;
			// The plane goes under the root of the default 2D layer set, then old linked graphics
			// are relinked to it.
			plane.SetParentLayer(root);
			if (links != null)
			{
				foreach (CsLayerBase link in links)
				{
					CsGraphic graphic = link as CsGraphic;
					if (graphic != null)
					{
						graphic.SetLinkPlane(plane);
					}
				}
			}
		}

		public void CommandVram(string key, Vector2Int vramPosition, Vector2Int? vramSize = null)
		{
			// Nothing is done while no current vram is set.
			if (SingletonMonoBehaviour<DalraDor>.Instance.SystemData.CurrentVram == null)
			{
				return;
			}

			CsPlane plane = planeManager[key] as CsPlane;
			if (plane == null)
			{
				return;
			}
		}

		/// <summary>
		/// プレーンの表示優先度を設定します
		/// </summary>
		/// <param name="key"></param>
		public void CommandPriority(string key)
		{
		}

		/// <summary>
		/// プレーンの表示角度を設定します
		/// </summary>
		/// <param name="key"></param>
		/// <param name="value"></param>
		public void CommandRotate(string key, Vector3 value)
		{
			CsPlaneBase plane = planeManager[key];
			if (plane != null)
			{
				plane.SetStatusRotate(value);
			}
		}

		/// <summary>
		///  プレーンの表示角度を設定します
		/// </summary>
		/// <param name="key"></param>
		/// <param name="value"></param>
		public void CommandRotate(string key, VectorMask value)
		{
			CsPlaneBase plane = planeManager[key];
			if (plane != null)
			{
				plane.SetStatusRotate(value);
			}
		}

		/// <summary>
		/// プレーンの合成モードを設定します
		/// </summary>
		/// <param name="key"></param>
		/// <param name="mode"></param>
		public void CommandBlendMode(string key, CsPlaneBase.BlendMode mode)
		{
			CsPlaneBase plane = planeManager[key];
			if (plane != null)
			{
				plane.SetBlendMode(mode);
			}
		}

		/// <summary>
		/// 未実装
		/// </summary>
		/// <param name="key"></param>
		public void CommandColor(string key)
		{
		}

		/// <summary>
		/// 未実装
		/// </summary>
		/// <param name="key"></param>
		public void CommandAfter(string key)
		{
		}

		/// <summary>
		/// 未実装
		/// </summary>
		/// <param name="key"></param>
		public void CommandSpecialPlane(string key)
		{
		}

		/// <summary>
		/// 未実装
		/// </summary>
		/// <param name="key"></param>
		public void CommandVideo(string key)
		{
		}

		/// <summary>
		/// 未実装
		/// </summary>
		/// <param name="key"></param>
		public void CommandVcom(string key)
		{
		}

		/// <summary>
		/// プレーンの色調を変更します
		/// </summary>
		/// <param name="key"></param>
		/// <param name="mode"></param>
		public void CommandMode(string key, CsGraphic.ColorMode mode)
		{
			CsPlaneBase plane = planeManager[key];
			if (plane != null)
			{
				// Unlike GraphicController.CommandMode, the plane is not reloaded after the mode
				// change.
				plane.SetColorMode(mode);
			}
		}
		#endregion

		#region "複数型コマンド"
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
		/// baseコマンドを複数指定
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
		/// posコマンドを複数指定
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
		/// zoomコマンドを複数指定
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
		/// blendコマンドを複数指定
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
		/// dispコマンドを複数指定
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
		/// delayコマンドを複数指定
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
		/// shiftコマンドを複数指定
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
		/// motionコマンドを複数指定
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
		/// stopコマンドを複数指定
		/// </summary>
		/// <param name="keys"></param>
		public void CommandStop(string[] keys)
		{
			foreach (string key in keys)
			{
				CommandStop(key);
			}
		}

		public void CommandTargetLayer2D(string[] keys)
		{
			foreach (string key in keys)
			{
				CommandTargetLayer2D(key);
			}
		}

		public void CommandTargetLayer3D(string[] keys)
		{
			foreach (string key in keys)
			{
				CommandTargetLayer3D(key);
			}
		}
		#endregion
	}

}
