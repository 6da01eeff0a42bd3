/*
 * Owns a captured texture and the plane that draws it under the default layer set's root layer.
 * Create builds the pair after disposing any previous one, Destroy only flags them, and
 * CheckDestroy disposes them when polled, so release happens when the caller chooses.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DalraDor
{
	//	基本画像クラス
	public class BaseImage
	{
		~BaseImage()
		{
			_Destroy();
		}

		public void Create()
		{
			_Destroy();
			float	zOrder = -50.0f;
			CaptureTexture = new CsGraphicCaptureTexture();
			CaptureTexture.Capture(zOrder, 0, 0, 0.0f);
			CapturePlane = new CsCapturePlane();
			CapturePlane.SetTexture(CsCapturePlane.RenderMode.Rdraw, CaptureTexture);
			CapturePlane.SetPriority(900);
			CapturePlane.SetStatusDisplay(true);
			CapturePlane.SetParentLayer(KeyManager<LayerSetManager, CsLayerSet>.Instance.DefaultFesLayerSet.RootLayer);
		}

		public void Destroy()
		{
			ReserveDestroy = true;
		}

		public void CheckDestroy()
		{
			if (ReserveDestroy == true)
			{
				_Destroy();
			}
		}

		/// <summary>
		/// Works when nothing was created and clears the pending flag.
		/// </summary>
		private void _Destroy()
		{
			if (CaptureTexture != null)
			{
				CaptureTexture.Dispose();
			}
			CaptureTexture = null;
			if (CapturePlane != null)
			{
				CapturePlane.Dispose();
			}
			CapturePlane = null;
			ReserveDestroy = false;
		}

		public void Show(bool show)
		{
			//CsCapturePlaneはLater処理で描画するので
			//Alphaは使えない
			if (CapturePlane != null)
			{
				// Does nothing before Create or after disposal.
				CapturePlane.Status.IsDisplay = show;
			}
		}

		CsGraphicCaptureTexture	CaptureTexture;
		CsCapturePlane			CapturePlane;
		bool					ReserveDestroy;
	}
}
