/*
 * Shows the running score as a row of up to ten digit meshes over a background from the main
 * atlas. Initialize builds the meshes and calls Reset, which hides everything and zeroes the
 * score. SetScore and AddScore clamp the value at zero and redraw the digits, but the redraw is
 * skipped while the display is off; SetDisp(true) redraws from currentScore so the shown value
 * catches up. Update only pushes changed Status values to the meshes.
 */
using UnityEngine;
using static DalraDor.Platform;

namespace DalraDor.AddOn.MiniGameLP02
{
	/// <summary>
	/// UI スコア
	/// </summary>
	public class UIScore : UIBase
	{
		/// <summary>桁数</summary>
		private const int MaxCol = 10;

		/// <summary>UIの基準プライオリティ</summary>
		private const float basePriority = 100;

		/// <summary>背景</summary>
		private CsGraphicMeshContainer imgBg = null;

		/// <summary>スコア桁郡</summary>
		private CsGraphicMeshContainer[] imgScore = new CsGraphicMeshContainer[MaxCol];

		/// <summary>スコア桁別位置</summary>
		private Vector2[] colPosition = new Vector2[MaxCol];

		/// <summary>画像のアトラス</summary>
		private AtxImage atxImage = null;

		/// <summary>
		/// Never below zero after SetScore or AddScore. It keeps changing while hidden, even though
		/// the digits are not redrawn then.
		/// </summary>
		public long currentScore
		{
			get;
			private set;
		}

		/// <summary>表示状態</summary>
		private bool currentDisp = false;

		/// <summary>
		/// イニシャライズ関数
		/// </summary>
		public UIScore(UIManager manager) : base(manager)
		{

		}

		/// <summary>
		/// イニシャライズ関数
		/// </summary>
		public override void Initialize()
		{
			string name = UIManager.mainImageName;
			atxImage = uiManager.LoadImage(name);

			// 背景
			imgBg = new CsGraphicMeshContainer();
			imgBg.enableStencil = false;
			imgBg.ReadFile(atxImage, name, 301);

			var vec = Vector3.zero;
			vec.z = basePriority;
			imgBg.Status.Anchor = vec;

			// The background uses key 600 and the digits use 601 to 610, so each mesh has its own
			// key.
			uiManager.imgPacking.AddMesh(600, 600, imgBg);

			// 桁
			for (int i = 0; i < MaxCol; i++)
			{
				// Slot 0 is the leftmost, most significant digit. Each slot has a fixed position
				// read from ids 600 to 609.
				colPosition[i] = uiManager.GetImagePos(name, 600 + i);
				imgScore[i] = new CsGraphicMeshContainer();
				imgScore[i].enableStencil = false;
				imgScore[i].Status.Position = colPosition[i];

				vec = Vector3.zero;
				vec.z = 90;
				imgScore[i].Status.Anchor = vec;

				uiManager.imgPacking.AddMesh(600 + i + 1, 600 + 1, imgScore[i]);
			}

			Reset();
		}

		/// <summary>
		/// デストロイ関数
		/// </summary>
		public override void Dispose()
		{
			if (imgBg != null)
			{
				imgBg.Dispose();
				imgBg = null;
			}

			for (int i = 0; i < imgScore.Length; i++)
			{
				if (imgScore[i] != null)
				{
					imgScore[i].Dispose();
					imgScore[i] = null;
				}
			}
		}

		/// <summary>
		/// 更新処理
		/// </summary>
		public override void Update(float deltaTime)
		{
			CheckUpdateImage();
		}

		/// <summary>
		/// 状態が変更されていた場合、メッシュを更新させる
		/// </summary>
		private void CheckUpdateImage()
		{
			// These fields are used without null checks, so Update and Reset need Initialize first
			// and must not follow Dispose.
			if (imgBg.Status.IsUpdate) { imgBg.UpdateStatus(); }

			foreach (var score in imgScore)
			{
				if (score.Status.IsUpdate) { score.UpdateStatus(); }
			}
		}

		/// <summary>
		/// アルファの設定
		/// </summary>
		public override void SetAlpha(float alpha)
		{
			Color col = Color.white;
			col.a = alpha;

			if (imgBg != null) { imgBg.Status.Color = col; }

			foreach (var score in imgScore)
			{
				score.Status.Color = col;
			}
		}

		/// <summary>
		/// 表示・非表示
		/// </summary>
		public override void SetDisp(bool disp)
		{
			currentDisp = disp;

			if (imgBg != null) { imgBg.Status.IsDisplay = disp; };

			// 表示をONにするときはアップデートを行う
			if (disp)
			{
				// Redraws from the stored score, picking up any changes made while hidden.
				SetScore(currentScore);
			}
			// 非表示にするときはスコアを消す
			else
			{
				foreach (var score in imgScore)
				{
					score.Status.IsDisplay = disp;
				}
			}
		}

		/// <summary>
		/// リセット
		/// </summary>
		public override void Reset()
		{
			// currentDisp is cleared first, so the SetScore call below only stores 0 without
			// drawing.
			currentDisp = false;
			currentScore = 0L;

			imgBg.Status.IsDisplay = false;
			foreach (var container in imgScore)
			{
				container.Status.IsDisplay = false;
			}

			SetScore(currentScore);
			CheckUpdateImage();
		}

		/// <summary>
		/// スコア設定
		/// </summary>
		/// <param name="score">スコア</param>
		public void SetScore(long score)
		{
			currentScore = score;
			if (currentScore < 0)
			{
				currentScore = 0;
			}

			// スコア更新
			UpdateScore();
		}

		/// <summary>
		/// スコア加算
		/// </summary>
		/// <param name="point">ポイント</param>
		public void AddScore(int point)
		{
			// The point is added in long arithmetic before clamping, so a negative point value can
			// lower the score no further than 0.
			currentScore += (long)point;
			if(currentScore < 0)
			{
				currentScore = 0;
			}

			// スコア更新
			UpdateScore();
		}

		/// <summary>
		/// スコアメッシュの更新
		/// </summary>
		private void UpdateScore()
		{
			// 非表示なら何もしない
			if (currentDisp == false)
			{
				return;
			}

			long score = currentScore;
			string name = UIManager.mainImageName;
			
			// 一度消して
			foreach (var container in imgScore)
			{
				container.Status.IsDisplay = false;
			}

			// 現状フォントの7*16の開始ポイント
			var baseid = 900;
			
			// 0の時だけ特殊処理
			if (score == 0)
			{
				var container = imgScore[0];
				container.ReadFile(atxImage, name, baseid);
				container.Status.IsDisplay = true;
				container.UpdateStatus();
			}
			else
			{
				// col counts the digits, and mod becomes 10 to the power col-1 (MaxCol is 10). For
				// 305: col 3, mod 100. The loop then writes 3, 0, 5 into slots 0, 1, 2, taking
				// score / mod and keeping score % mod each time.
				int col = 1;
				int mod = 1;
				long temp = score;

				// 剰余を除き、桁数と剰余の足を作る
				while ((temp = temp / 10) != 0)
				{
					mod *= MaxCol;
					col++;
				}

				// 表示できる行数を上回っている場合は増やさない
				for (var i = 0; (i < MaxCol) && (i < col); i++)
				{
					// 剰余を出し、剰余を計算して向こうの処理を行う
					var show = (int)(score / mod);

					// IDは0ベースなので、現状フォントの7*16の開始ポイントを足して参照する
					var container = imgScore[i];
					container.ReadFile(atxImage, name, baseid + show);
					container.Status.IsDisplay = true;
					container.UpdateStatus();

					// 剰余を切り捨てて計算用の変数に格納する
					score %= mod;
					
					// 剰余の足を小さくする
					mod /= MaxCol;
				}
			}
		}
	}
}
