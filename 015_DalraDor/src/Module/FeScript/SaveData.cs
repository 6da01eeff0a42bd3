/*
 * Wraps one save slot's preview data for display: Open resolves a slot number to a preview, and
 * the getters read message text, a flag value, a thumbnail mesh and voice names from it. Open
 * looks in the shared SaveCache first, then a preview file, then loads the full save and derives a
 * preview, storing any result back in the cache. The static helpers answer existence and breakage
 * questions about a slot without opening it, giving the cache precedence over the files.
 */
using System;
using UnityEngine;
using DalraDor;
using DalraDor.Config;
using DalraDor.Utility;
using DalraDor.Module.DalraDor2;
using static DalraDor.Module.ModuleDalraDor2;
using DalraDor.File;
using DalraDor.Value;

namespace DalraDor.Module.FeScript
{
	public class SaveData
	{
		/// <summary>
		/// The manager is read when the object is constructed, not on each call.
		/// </summary>
		private SaveManagerCS2 saveManager = ModuleDalraDor2.DalraDor2.SaveManager;
		private int saveNo	= -1;
		private PreviewSaveDataCS2 previewData = null;
		private VariableSet variableSet = null;

		/// <summary>
		/// After Dispose, the getters that check previewData return their empty values.
		/// </summary>
		public void Dispose()
		{
			if (previewData != null)
			{
				previewData.Dispose();
				previewData = null;
			}
		}

		public static bool IsExistSaveData(int no)
		{
			// A cached preview counts as existing even when the preview file check would fail.
			if (SaveCache.Instance.Search(no) != null) return true;
			if (ModuleDalraDor2.DalraDor2.SaveManager.IsExistPreviewSaveFile(no)) return true;
			return false;
		}
		public static bool IsBrokenSaveData(int no)
		{
			// A cached slot is reported as not broken, because this check runs before the file
			// check.
			if (SaveCache.Instance.Search(no) != null) return false;
			if (ModuleDalraDor2.DalraDor2.SaveManager.IsBrokenSaveFile(no)) return true;
			return false;
		}

		/// <summary>
		/// Returns true when any source yielded a preview; saveNo is recorded even on failure, so
		/// GetFileTime still queries that slot.
		/// </summary>
		public bool Open(int no)
		{
			this.saveNo = no;
			previewData = SaveCache.Instance.Search(no);

			if (previewData == null)
			{
				if (saveManager.IsExistPreviewSaveFile(no))
				{
					previewData = saveManager.PreviewLoad(no);
				}
				else
				{
					//------------------------------------------------------
					// プレビューデータが存在しないので、フルデータを読み込んでキャッシュさせる
					//------------------------------------------------------
					SaveDataCS2 save = saveManager.LoadData(no);
					// If the full load returns null, Open fails and nothing is cached.
					if (save != null) previewData = save.CreatePreview();
				}
				//------------------------------------------------------
				// プレビューデータのキャッシュ
				//------------------------------------------------------
				if (previewData != null) SaveCache.Instance.Update(no, previewData);
			}

			if (previewData != null) return true;
			return false;
		}

		public DateTime GetFileTime()
		{
			return saveManager.GetTime(saveNo);
		}

		public string GetMessage()
		{
			if (previewData == null) return "";

			//-------------------------------------------------------------------
			// 言語設定配列のチェック
			//-------------------------------------------------------------------
			int lang_no = ConfigData.Instance.Language.GetCurrentID();
			string msg = previewData.MessageText;
			// Per-language text replaces MessageText only when the table exists, the current
			// language id is not -1 and the table has that id; otherwise the default message is
			// returned.
			if (previewData.LanguageText != null && lang_no != -1)
			{
				if (previewData.LanguageText.ContainsKey(lang_no))
				{
					msg = previewData.LanguageText[lang_no];
				}
			}
			return msg;
		}

		public string GetSceneTitle()
		{
			if (previewData == null) return "";

			return "シーンタイトル";
		}

		public int GetFlag(int no)
		{
			if (previewData == null) return 0;

			// Variable data is deserialized on the first call and reused by later GetFlag calls on
			// this object.
			if (variableSet == null)
			{
				byte[] byte_data = previewData.VariableDataCurrent;
				variableSet = SaveBuffer.ObjectFromByteArray<VariableSet>(byte_data);
			}
			if (variableSet == null) return 0;

			// no must be a valid index into IntVariable.
			return variableSet.IntVariable[no];
		}

		public CsGraphicMeshContainer GetThumbnail(int width, int height)
		{
			//-----------------------------------------------------------
			// サムネイル情報の取得
			//-----------------------------------------------------------
			if (previewData == null) return null;
			if (previewData.ThumbnailData == null) return null;
			// A texture decoded successfully by an earlier call is kept on the preview and reused,
			// so the image bytes are not decoded again.
			Texture2D texture = previewData.expandThumbnail;
			if (texture == null)
			{
				texture = new Texture2D(1, 1);
				// The second argument to LoadImage marks the texture as no longer readable from
				// script after upload.
				bool isLoad = texture.LoadImage(previewData.ThumbnailData, true);
				if (!isLoad) return null;
			}

			//-----------------------------------------------------------
			// はめ込み範囲情報の作成
			//-----------------------------------------------------------
			float x = ConfigData.Instance.SaveInfo.ThumbnailWidth;
			float y = ConfigData.Instance.SaveInfo.ThumbnailHeight;
			// The mesh maps the configured thumbnail area, independent of the decoded image's own
			// size.
			Rect unv = new Rect(0.0f, 0.0f, x, y);

			//-----------------------------------------------------------
			// グラフィック情報の作成
			//-----------------------------------------------------------
			CsGraphicMeshContainer mesh = new CsGraphicMeshContainer();
			mesh.CreateFromTexture(texture, unv);

			// Scaling applies only when both sizes are nonzero: a configured 320x180 thumbnail
			// requested at 160x90 gets scale (0.5, 0.5, 1), and with either size 0 the mesh keeps
			// the configured size.
			if (width != 0 && height != 0)
			{
				//-----------------------------------------------------------
				// 要求サイズに合わせて拡大縮小
				//-----------------------------------------------------------
				float sx = width / x;
				float sy = height / y;
				mesh.SetStatusScale(new Vector3(sx, sy, 1));
			}

			previewData.expandThumbnail = texture;
			return mesh;
		}

		public string GetVoiceName(int index)
		{
			// This getter reads previewData without a null check, so Open must have succeeded; an
			// index at or past the end of Voices yields an empty string.
			if (previewData.Voices.Count <= index) return "";
			return previewData.Voices[index];
		}
	}
}
