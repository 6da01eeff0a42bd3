/*
 * Shows the main event picture and keeps a hidden second picture whose pixel colours turn a screen
 * position into a part id through the game setting's colour table. When a picture change asks for
 * a fade, the current screen is captured onto a plane, and Update lowers that plane's alpha from 1
 * to 0 over 0.25 seconds before disposing it, so the old picture fades out over the new one.
 * Initialize must run before Update or Reset, because both use Atx without a null check.
 */
using DalraDor;
using DalraDor.File;
using static DalraDor.Platform;
using DalraDor.Utility;
using UnityEngine;
using UnityEngine.UI;

namespace DalraDor.AddOn.MiniGameLP02
{
	public class UIMain : UIBase
	{
		/// <summary>
		/// Picture that is drawn, anchored at z 600; its status is pushed to the graphics only in
		/// Update or right after a change.
		/// </summary>
		private CsGraphicAtrasTexture Atx;
		/// <summary>
		/// Read for pixel colours only and never displayed.
		/// </summary>
		private CsGraphicAtrasTexture ClickableMap;

		/// <summary>
		/// The capture texture and its plane exist only while a fade runs; a non-null capturePlane
		/// is what Update checks to run the fade.
		/// </summary>
		private CsGraphicCaptureTexture captureTexture;
		private CsCapturePlane capturePlane;
		/// <summary>
		/// Seconds since the current fade started.
		/// </summary>
		private float passTime = 0f;

		const float fadeTime = 0.25f;

		UnityEngine.Color32[] PartsColor = new Color32[]
{
			new Color32(255, 0, 0, 255),
			new Color32(  0, 255, 0, 255),
			new Color32(  0,   0, 255, 255),
			new Color32(255, 255, 0, 255),
			new Color32(255,   0, 255, 255),
			new Color32(  0, 255, 255, 255),
			new Color32(255, 255, 255, 255),
			new Color32(128,   0,   0, 255),
			new Color32(  0, 128,   0, 255),
			new Color32(  0,   0, 128, 255),
			new Color32(128, 128,   0, 255),
			new Color32(128,   0, 128, 255),
			new Color32(  0, 128, 128, 255),
			new Color32(128, 128, 128, 255),
		};


		public UIMain(UIManager manager) : base(manager)
		{
		}

		public override void Initialize()
		{
			Atx = new CsGraphicAtrasTexture();
			ClickableMap = new CsGraphicAtrasTexture();
			// GetMapColor and GetMapID read pixels back from this texture, so it is kept readable.
			ClickableMap.IsTextureReadable = true;
			ClickableMap.Status.IsDisplay = false;
			ClickableMap.UpdateStatus();

			Vector3 pos = Vector3.zero;
			pos.z = 600;
			Atx.Status.Anchor = pos;

			Atx.AtxImageGameObject.EnableStencil(false);

			Atx.BaseGameObject.name = "Event Image";
			ClickableMap.BaseGameObject.name = "ClickableMap Image";

			Atx.BaseGameObject.transform.SetParent(uiManager.mainGame.transform, false);
			ClickableMap.BaseGameObject.transform.SetParent(uiManager.mainGame.transform, false);

			// Hides Atx and drops any leftover fade objects.
			Reset();
		}

		public override void Dispose()
		{
			if (Atx != null)
			{
				Atx.Dispose();
				Atx = null;
			}
			if (ClickableMap != null)
			{
				ClickableMap.Dispose();
				ClickableMap = null;
			}
			if (captureTexture != null)
			{
				captureTexture.Dispose();
				captureTexture = null;
			}
			if (capturePlane != null)
			{
				capturePlane.Dispose();
				capturePlane = null;
			}
		}

		public override void Update(float deltaTime)
		{
			if (Atx.Status.IsUpdate)
			{
				Atx.UpdateStatus();
			}

			if (capturePlane != null)
			{
				// Example: after 0.1 s the alpha is Lerp(1, 0, 0.4) = 0.6; once passTime reaches
				// 0.25 the plane and texture are disposed and the fade stops.
				passTime += deltaTime;
				if (passTime >= fadeTime)
				{
					if (captureTexture != null)
					{
						captureTexture.Dispose();
						captureTexture = null;
					}
					if (capturePlane != null)
					{
						capturePlane.Dispose();
						capturePlane = null;
					}
				}
				else
				{
					float alpha = Mathf.Lerp(1f, 0f, passTime / fadeTime);
					capturePlane.SetAlpha(alpha);
				}
			}
		}

		public void ChangeVisual(string dif, bool fade)
		{
			if (fade == true)
			{
				// A fade that is still running is cut off, so only one capture plane exists at a
				// time and the new fade restarts from alpha 1.
				if (captureTexture != null)
				{
					captureTexture.Dispose();
					captureTexture = null;
				}
				if (capturePlane != null)
				{
					capturePlane.Dispose();
					capturePlane = null;
				}

				float z = -580f;
				captureTexture = new CsGraphicCaptureTexture();
				// The capture happens before Atx loads the new file, so the plane holds the old
				// picture.
				captureTexture.Capture(z, 0, 0, 0f);
				capturePlane = new CsCapturePlane();
				capturePlane.SetTexture(CsCapturePlane.RenderMode.Rdraw, captureTexture, null);
				capturePlane.BaseGameObject.transform.SetParent(uiManager.mainGame.transform, false);
				capturePlane.Status.IsDisplay = true;
				// Centres the plane on a 1920 x 1080 layout, at (960, 540).
				Vector3 pos = new Vector3(1920 / 2, 1080 / 2, 0f);
				capturePlane.Status.Position = pos;
				capturePlane.UpdateStatus();
				passTime = 0f;
			}

			// Without fade the picture is swapped at once; with fade it loads under the captured
			// plane.
			Atx.ReadFile(dif);
			Atx.UpdateStatus();
		}

		public void ChangeClickableMap(string map)
		{
			// Readable is set again before each load so the newly read map can be sampled.
			ClickableMap.IsTextureReadable = true;
			ClickableMap.ReadFile(map);
		}

		public Color32 GetMapColor(Vector2 pos)
		{
			Color32 color = Color.clear;
			// The boolean result is ignored here; the caller gets whatever the call writes into
			// color.
			ClickableMap.TryGetPixelByOffset(pos, out color, 128);
			return color;
		}

		public int GetMapID(Vector2 pos)
		{
			Color32 color;
			if (ClickableMap.TryGetPixelByOffset(pos, out color, 128) == false)
			{
				// -1 means no pixel was read or the colour is not in the table.
				return -1;
			}
			// Alpha is forced to 255 so that keys compare on RGB alone; a sampled (255,0,0,200) is
			// looked up as (255,0,0,255).
			color.a = 255;
			if (uiManager.mainGame.gameSetting.colorTable.ContainsKey(color))
			{
				return uiManager.mainGame.gameSetting.colorTable[color];
			}
			return -1;
		}

		public override void SetAlpha(float alpha)
		{
			// White keeps the picture's own colours and changes only opacity; the fade plane is
			// not affected.
			Color color = Color.white;
			color.a = alpha;
			if (Atx != null)
			{
				Atx.Status.Color = color;
			}
		}

		public override void SetDisp(bool disp)
		{
			if (Atx != null)
			{
				Atx.Status.IsDisplay = disp;
			}
		}

		public override void Reset()
		{
			passTime = 0f;
			Atx.Status.IsDisplay = false;
			Atx.UpdateStatus();

			if (captureTexture != null)
			{
				captureTexture.Dispose();
				captureTexture = null;
			}
			if (capturePlane != null)
			{
				capturePlane.Dispose();
				capturePlane = null;
			}
		}
	}
}
