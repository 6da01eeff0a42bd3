/*
 * Builds and animates the result screen. LoadImages creates the background, character, rank and
 * text meshes from the result atlas, plus three buttons and twelve digit slots each for the score
 * and high score, then hides everything through Reset. Callers set the score with SetPoint and the
 * high score with SetHiScore, start AnimateCount and AnimateRank, and poll IsAnimateCount and
 * IsAnimateRank. Update advances both animations from the shared delayAnimate timer, pushes
 * changed Status values to the meshes through CheckUpdateImage and passes the frame on to the
 * buttons. Button presses are read by index 0, 1 and 2 through IsPushRetry, IsPushTweet and
 * IsPushExit.
 */
using UnityEngine;
using static DalraDor.Platform;

namespace DalraDor.AddOn.MiniGameLP02
{
	/// <summary>
	/// UI リザルト
	/// </summary>
	public class UIResultTr : UIBase
	{
		/// <summary>UIの基準プライオリティ</summary>
		private const float basePriority = 300;

		/// <summary>表示できるスコアの最大行数</summary>
		private const int MaxScoreCol = 12;

		/// <summary>数値アニメのディレイ</summary>
		private const float DelayTime = 0.07f;

		/// <summary>ランク文字列のスケールアニメ時間</summary>
		private const float ScaleRankTime = 1.0f;

		/// <summary>ランク文字列のスケール初期値</summary>
		private const float ScaleRankStart = 2.0f;

		//------------------------------------------------------------------

		/// <summary>背景</summary>
		private CsGraphicMeshContainer imgBg = null;

		/// <summary>キャラ</summary>
		private CsGraphicMeshContainer imgChar = null;

		/// <summary>スコア背景</summary>
		private CsGraphicMeshContainer imgScoreBG = null;

		/// <summary>[RESULT]位置あわせ用</summary>
		private CsGraphicMeshContainer imgRank = null;

		/// <summary>ランク文字列</summary>
		private CsGraphicMeshContainer imgText = null;

		/// <summary>画像のアトラス</summary>
		private AtxImage atxImage = null;

		/// <summary>スコア桁群(int)</summary>
		private CsGraphicMeshContainer[] imgScore = new CsGraphicMeshContainer[MaxScoreCol];

		/// <summary>ハイスコア桁群(int)</summary>
		private CsGraphicMeshContainer[] imgHiScore = new CsGraphicMeshContainer[MaxScoreCol];

		/// <summary>ボタン</summary>
		private UIResultButton[] resultButton = null;

		/// <summary>カウント対象の現在のスコア</summary>
		int Score;

		/// <summary>ハイスコア</summary>
		int HiScore;

		/// <summary>カウント処理内で使うスコア</summary>
		int ScoreWork;

		/// <summary>カウント演出中か</summary>
		private bool isAnimateCount;

		/// <summary>現在の数値</summary>
		private int currentNum;

		/// <summary>現在の桁</summary>
		private int currentCol;

		/// <summary>現在ターゲットにしている数値</summary>
		private int currentTarget;

		/// <summary>rank演出中か</summary>
		private bool isAnimateRank;

		/// <summary>rankのスケール</summary>
		float scaleRank;

		/// <summary>rankのスケールアニメ経過時間</summary>
		float scaleRankPass;

		/// <summary>rankの通常位置</summary>
		private Vector2 posRank;

		/// <summary>演出のディレイ時間</summary>
		private float delayAnimate;

		/// <summary>スコアアニメ用のサウンドチャンネル</summary>
		private int seChannel = -1;

		/// <summary>
		/// イニシャライズ関数
		/// </summary>
		public UIResultTr(UIManager manager):base(manager)
		{

		}

		/// <summary>
		/// イニシャライズ関数
		/// </summary>
		public override void Initialize()
		{
			// Initialize only resets the count state and opens the SE channel. The images are
			// created later by LoadImages, and UpdateScore uses the digit slots without null
			// checks, so SetHiScore and the count animation need LoadImages first.
			isAnimateCount = false;
			// ScoreWork is the part of Score already counted up, built one digit at a time in
			// Update; it starts from zero here.
			ScoreWork = 0;
			// スコアアニメ用のサウンドチャンネル
			seChannel = AudioManager.Instance.Open("se", "se_sys_04", "se 0", false);
		}

		/// <summary>
		/// デストロイ関数
		/// </summary>
		public override void Dispose()
		{
			ReleaseImages();
		}

		/// <summary>
		/// 画像作成
		/// </summary>
		/// <param name="rank">rankno</param>
		/// <param name="text">文字画像no</param>
		public void LoadImages(int rank, int text)
		{
			string name = UIManager.resultImageName;
			// The atlas is kept in atxImage because UpdateScore reads digit images from it long
			// after loading.
			atxImage = uiManager.LoadImage(name);

			// スコア背景
			imgBg = LoadImage(atxImage, name, 0, 0);

			// キャラ
			imgChar = LoadImage(atxImage, name, 20+rank, 1);

			// スコアBG
			imgScoreBG = LoadImage(atxImage, name, 10, 5);

			// Result位置あわせ用
			imgRank = LoadImage(atxImage, name, 50+rank, 20);
			// The rank image is moved to the position stored for id 60, and that position is also
			// where the rank zoom in Update comes to rest.
			posRank = uiManager.GetImagePos(name, 60);
			imgRank.Status.Position = posRank;

			// RankText
			imgText = LoadImage(atxImage, name, 30+text, 10);


			// ボタン作成
			resultButton = new UIResultButton[3];

			// The IsPush methods rely on this creation order: slot 0 retry, 1 tweet, 2 exit.
			// MakeButton gets 100/450, 200/460 and 300/470.
			for (int i = 0; i < 3; i++)
			{
				resultButton[i] = new UIResultButton(uiManager);
				resultButton[i].Initialize();

				// メッシュ登録
				resultButton[i].MakeButton((i + 1) * 100, 450 + (i * 10));
			}

			// スコア
			for (int i = 0; i < MaxScoreCol; i++)
			{
				// Slot i takes its position from id 700+i and is registered under key 1200+i. The
				// high score row uses 750+i and 1250+i, so no two digit meshes share a key.
				int id = 700 + i;
				int pri = 70;
				Vector2 pos = uiManager.GetImagePos(name, id);

				// Created without an image; UpdateScore reads a digit image into the slot whenever
				// the value is drawn.
				imgScore[i] = new CsGraphicMeshContainer();
				imgScore[i].enableStencil = false;
				imgScore[i].Status.Position = pos;

				var vec = Vector3.zero;
				// Anchor z is basePriority minus the priority: 300 - 70 = 230. LoadImage uses the
				// same formula.
				vec.z = basePriority - pri;
				imgScore[i].Status.Anchor = vec;
				uiManager.imgPacking.AddMesh((id + 500), pri, imgScore[i]);
			}

			// ハイスコア
			for (int i = 0; i < MaxScoreCol; i++)
			{
				int id = 750 + i;
				int pri = 70;
				Vector2 pos = uiManager.GetImagePos(name, id);

				imgHiScore[i] = new CsGraphicMeshContainer();
				imgHiScore[i].enableStencil = false;
				imgHiScore[i].Status.Position = pos;

				var vec = Vector3.zero;
				vec.z = basePriority - pri;
				imgHiScore[i].Status.Anchor = vec;
				uiManager.imgPacking.AddMesh((id + 500), pri, imgHiScore[i]);
			}

			// リセット
			Reset();
		}

		/// <summary>
		/// 画像の破棄
		/// </summary>
		public void ReleaseImages()
		{
			// スコア背景
			if (imgBg != null)
			{
				// Each release nulls its field, so a second call (for example Dispose after
				// ReleaseImages) skips what is already gone.
				imgBg.Dispose();
				imgBg = null;
			}

			// キャラ
			if (imgChar != null)
			{
				imgChar.Dispose();
				imgChar = null;
			}

			// スコアBG
			if (imgScoreBG != null)
			{
				imgScoreBG.Dispose();
				imgScoreBG = null;
			}

			// Rank位置あわせ
			if (imgRank != null)
			{
				imgRank.Dispose();
				imgRank = null;
			}

			// RankText
			if (imgText != null)
			{
				imgText.Dispose();
				imgText = null;
			}

			// スコア
			for (int i = 0; i < MaxScoreCol; i++)
			{
				if (imgScore[i] != null)
				{
					imgScore[i].Dispose();
					imgScore[i] = null;
				}

				if (imgHiScore[i] != null)
				{
					imgHiScore[i].Dispose();
					imgHiScore[i] = null;
				}
			}

			// ボタン
			if (resultButton != null)
			{
				for (int i = 0; i < 3; i++)
				{
					if (resultButton[i] != null)
					{
						resultButton[i].Dispose();
						resultButton[i] = null;
					}
				}
				resultButton = null;
			}
		}

		/// <summary>
		/// 画像cgROMパックメッシュを作成
		/// </summary>
		private CsGraphicMeshContainer LoadImage(AtxImage atx, string name, int id, int pri)
		{
			// Builds one atlas mesh with stencil off and anchor z = 300 - pri, and registers it
			// with key 500+pri and 50+pri as the second argument. For example, the character (pri
			// 1) gets key 501 and anchor z 299. The pri values 0, 1, 5, 10 and 20 keep the keys
			// distinct.
			var ret = new CsGraphicMeshContainer();
			ret.enableStencil = false;
			ret.ReadFile(atx, name, id);

			var vec = Vector3.zero;
			vec.z = basePriority - pri;
			ret.Status.Anchor = vec;

			uiManager.imgPacking.AddMesh((500 + pri), (50 + pri), ret);

			return ret;
		}

		/// <summary>
		/// 更新
		/// </summary>
		public override void Update(float deltaTime)
		{
			// Counts the score up one digit place at a time, from the ones digit upward. The shown
			// value is ScoreWork plus the digit now being counted.
			if (isAnimateCount)
			{
				// 演出中（カウントアップ）
				delayAnimate -= deltaTime;
				// One step runs each time delayAnimate expires. When a digit reaches a nonzero
				// target, no delay is set, so the next step runs on the following frame.
				if(delayAnimate <= 0)
				{
					// スコアアニメのＳＥ
					PlaySE();

					// 次の数値に変更
					currentNum++;
					// currentCol/10 is the place value being counted (1, 10, 100...), and
					// currentNum is the step within that place. The high score is raised along
					// with the count whenever the shown value passes it.
					int num = ((currentCol/10) * currentNum);

					// ハイスコア更新
					if (ScoreWork + num > HiScore)
					{
						// スコアより大きくなった場合
						HiScore = ScoreWork + num;
					}

					// スコア更新
					UpdateScore(ScoreWork + num, HiScore);

					// When the current digit reaches its target, its value is folded into
					// ScoreWork and counting moves up one place. Example, Score 305: the ones
					// count 0 to 5 (ScoreWork 5); the tens target is 0 and finishes in one step;
					// the hundreds then add 100, 200, 300, reaching 305 and ending.
					if (currentNum == currentTarget)
					{
						// 1桁大きくする
						ScoreWork += num;
						currentCol *= 10;

						// ターゲット更新
						currentTarget = (Score / (currentCol/10)) % 10;
						// Set to -1 so the increment on the next step starts the new place at 0.
						currentNum = -1;

						// ターゲットが0ならディレイをかける
						if(currentTarget == 0)
						{
							// A zero digit finishes in a single step, so this delay keeps a pause
							// between places.
							delayAnimate = DelayTime;
						}
					}
					else
					{
						// 適宜ディレイ時間を設定
						delayAnimate = DelayTime;
					}

					// The count ends only when the counted digits add up exactly to Score. With
					// Score 0, the first step finishes the ones digit with ScoreWork 0 and stops.
					if (ScoreWork == Score)
					{
						// 終了
						isAnimateCount = false;
					}
				}
			}

			// Uses the same delayAnimate timer as the count, so the zoom only moves once that
			// timer has run out.
			if(isAnimateRank)
			{
				// 演出中(rankのスケールアニメ)
				delayAnimate -= deltaTime;
				if(delayAnimate <= 0)
				{
					// Elapsed time is capped at ScaleRankTime so the last frame lands exactly on
					// scale 1 and the resting position.
					scaleRankPass += deltaTime;
					if(scaleRankPass >= ScaleRankTime)
					{
						scaleRankPass = ScaleRankTime;
						isAnimateRank = false;
					}

					// スケール値の更新
					scaleRank = Mathf.Lerp(ScaleRankStart, 1.0f, scaleRankPass / ScaleRankTime );
					// Example at 0.5 s: scale 1.5 and offset (-78.5, -86) from posRank. At 1 s the
					// image sits at posRank with scale 1.
					imgRank.Status.Scale = new Vector3(scaleRank, scaleRank, 1.0f);
					// Display is switched on here rather than in SetDisp, which keeps the rank
					// hidden until its zoom begins.
					imgRank.Status.IsDisplay = true;

					// 位置補間
					var x = Mathf.Lerp(-157.0f, 0.0f, scaleRankPass / ScaleRankTime);
					var y = Mathf.Lerp(-172.0f, 0.0f, scaleRankPass / ScaleRankTime);
					Vector3 pos = posRank;
					pos.x += x;
					pos.y += y;
					// z is copied from the current position, so only x and y follow the
					// interpolation.
					pos.z = imgRank.Status.Position.z;
					imgRank.Status.Position = pos;
				}
			}

			// Runs after both animations so the Status changes made this frame reach the meshes
			// within the same Update.
			CheckUpdateImage();

			// ボタン更新
			if (resultButton != null)
			{
				for (int i = 0; i < 3; i++)
				{
					if (resultButton[i] != null)
					{
						resultButton[i].Update(deltaTime);
					}
				}
			}
		}

		/// <summary>
		/// 状態が変更されていた場合、メッシュを更新させる
		/// </summary>
		private void CheckUpdateImage()
		{
			// UpdateStatus is called only for meshes whose Status has the IsUpdate flag set;
			// unchanged meshes are skipped.
			if (imgBg != null && imgBg.Status.IsUpdate) { imgBg.UpdateStatus(); }
			if (imgChar != null && imgChar.Status.IsUpdate) { imgChar.UpdateStatus(); }
			if (imgScoreBG != null && imgScoreBG.Status.IsUpdate) { imgScoreBG.UpdateStatus(); }
			if (imgRank != null && imgRank.Status.IsUpdate) { imgRank.UpdateStatus(); }

			// スコア
			if (imgScore != null)
			{
				foreach (CsGraphicMeshContainer score in imgScore)
				{
					if (score != null && score.Status.IsUpdate)
					{
						score.UpdateStatus();
					}
				}
			}

			// ハイスコア
			if (imgHiScore != null)
			{
				foreach (CsGraphicMeshContainer hiscore in imgHiScore)
				{
					if (hiscore != null && hiscore.Status.IsUpdate)
					{
						hiscore.UpdateStatus();
					}
				}
			}

			if (imgText != null && imgText.Status.IsUpdate) { imgText.UpdateStatus(); }
		}

		/// <summary>
		/// アルファの設定
		/// </summary>
		public override void SetAlpha(float alpha)
		{
			// Each image gets white with the given alpha, so only opacity changes, not tint. The
			// score and high score digit slots are not touched here.
			Color col = Color.white;
			col.a = alpha;

			if (imgBg != null) { imgBg.Status.Color = col; };
			if (imgChar != null) { imgChar.Status.Color = col; };
			if (imgScoreBG != null) { imgScoreBG.Status.Color = col; };
			if (imgRank != null) { imgRank.Status.Color = col; };

			if (imgText != null) { imgText.Status.Color = col; };

			// ボタン
			if (resultButton != null)
			{
				for (int i = 0; i < 3; i++)
				{
					if (resultButton[i] != null)
					{
						resultButton[i].SetAlpha(alpha);
					}
				}
			}
		}

		/// <summary>
		/// 表示・非表示
		/// </summary>
		public override void SetDisp(bool disp)
		{
			if (imgBg != null) { imgBg.Status.IsDisplay = disp; };
			if (imgChar != null) { imgChar.Status.IsDisplay = disp; };
			if (imgScoreBG != null) { imgScoreBG.Status.IsDisplay = disp; };
			// Rankは演出中は非表示にする
			if (imgRank != null) { imgRank.Status.IsDisplay = false; };

			if (imgText != null) { imgText.Status.IsDisplay = disp; };

			// ボタン
			if (resultButton != null)
			{
				for (int i = 0; i < 3; i++)
				{
					if (resultButton[i] != null)
					{
						resultButton[i].SetDisp(disp);
					}
				}
			}
		}

		/// <summary>
		/// リセット
		/// </summary>
		public override void Reset()
		{
			// The main images are hidden and pushed by CheckUpdateImage. The digit slots are
			// hidden after that call, so their state reaches the meshes at the next
			// CheckUpdateImage.
			if (imgBg != null) { imgBg.Status.IsDisplay = false; };
			if (imgChar != null) { imgChar.Status.IsDisplay = false; };
			if (imgScoreBG != null) { imgScoreBG.Status.IsDisplay = false; };
			if (imgRank != null) { imgRank.Status.IsDisplay = false; };

			if (imgText != null) { imgText.Status.IsDisplay = false; };

			CheckUpdateImage();

			// ボタン
			if (resultButton != null)
			{
				for (int i = 0; i < 3; i++)
				{
					if (resultButton[i] != null)
					{
						resultButton[i].Reset();
					}
				}
			}

			// スコア
			if (imgScore != null)
			{
				foreach (CsGraphicMeshContainer score in imgScore)
				{
					if (score != null)
					{
						score.Status.IsDisplay = false;
					}
				}
			}

			// ハイスコア
			if (imgHiScore != null)
			{
				foreach (CsGraphicMeshContainer hiscore in imgHiScore)
				{
					if (hiscore != null)
					{
						hiscore.Status.IsDisplay = false;
					}
				}
			}
		}

		/// <summary>
		/// ボタン更新
		/// </summary>
		public void EnableButton(bool enable)
		{
			if (resultButton != null)
			{
				for (int i = 0; i < 3; i++)
				{
					if (resultButton[i] != null)
					{
						resultButton[i].EnableButton(enable);
					}
				}
			}
		}

		/// <summary>
		/// リトライボタン
		/// </summary>
		public bool IsPushRetry()
		{
			// Returns false while no buttons exist, before LoadImages or after ReleaseImages.
			return (resultButton != null && resultButton[0] != null && resultButton[0].IsPush());
		}

		/// <summary>
		/// ツイートボタン
		/// </summary>
		public bool IsPushTweet()
		{
			return (resultButton != null && resultButton[1] != null && resultButton[1].IsPush());
		}

		/// <summary>
		/// 終了ボタン
		/// </summary>
		public bool IsPushExit()
		{
			return (resultButton != null && resultButton[2] != null && resultButton[2].IsPush());
		}

		/// <summary>
		/// 押下情報をリセット
		/// </summary>
		public void ResetButton()
		{
			if (resultButton != null)
			{
				foreach (UIResultButton button in resultButton)
				{
					button.ResetPush();
				}
			}
		}

		/// <summary>
		/// カウント設定
		/// </summary>
		/// <param name="col">桁（1,10,100...）</param>
		/// <param name="count">数</param>
		public void SetCount(int col, int count)
		{
		}

		/// <summary>
		/// 点数設定
		/// </summary>
		/// <param name="col">桁（1,10,100...）</param>
		/// <param name="count">数</param>
		public void SetPoint(int col, int count)
		{
			// Only col 0 sets Score, the value AnimateCount counts toward; other columns are
			// ignored.
			if (col == 0)
			{
				// 0桁目だけスコア反映
				Score = count;
			}
		}

		/// <summary>
		/// ハイスコア設定
		/// </summary>
		/// <param name="score">スコア</param>
		public void SetHiScore(int score)
		{
			// スコア更新
			HiScore = score;
			// Draws the high score with the score shown as 0, which is also where the count
			// animation starts from.
			UpdateScore(0, HiScore);
		}

		/// <summary>
		/// カウントアニメーション
		/// </summary>
		public void AnimateCount()
		{
			// 0位置からアニメを行う
			isAnimateCount = true;
			// currentCol is ten times the place value being counted, so 10 starts at the ones
			// digit. The target is that digit of Score, for example 5 for 305.
			currentCol = 10;
			currentNum = -1;
			currentTarget = (Score / (currentCol / 10)) % 10;
			// A zero delay makes the first count step run on the next Update.
			delayAnimate = 0;
		}

		/// <summary>
		/// カウントアニメ中かチェック
		/// </summary>
		public bool IsAnimateCount()
		{
			return isAnimateCount;
		}

		/// <summary>
		/// Rank文字を表示
		/// </summary>
		public void AnimateRank()
		{
			// Starts the zoom at ScaleRankStart. The image stays hidden until Update applies the
			// first frame after delayAnimate has run out.
			isAnimateRank = true;
			scaleRankPass = 0;
			scaleRank = ScaleRankStart;
		}

		/// <summary>
		/// Rank演出中かチェック
		/// </summary>
		public bool IsAnimateRank()
		{
			return isAnimateRank;
		}

		/// <summary>
		/// スコアメッシュの更新
		/// </summary>
		/// <param name="score">スコア</param>
		/// <param name="hiscore">ハイスコア</param>
		private void UpdateScore(int score, int hiscore)
		{
			// All slots are hidden first, so digits left over from a longer earlier value do not
			// stay on screen.
			string name = UIManager.resultImageName;
			int baseid;

			// 一度消して
			for (var i = 0; i < MaxScoreCol; i++)
			{
				imgScore[i].Status.IsDisplay = false;
				imgHiScore[i].Status.IsDisplay = false;
			}

			// 現状フォントの7*16の開始ポイント
			baseid = 900;

			// 0の時だけ特殊処理
			if (score == 0)
			{
				// Zero would skip the digit loop, so it is drawn as a single 0 in slot 0.
				var container = imgScore[0];
				container.ReadFile(atxImage, name, baseid);
				container.Status.IsDisplay = true;
				container.UpdateStatus();
			}
			else
			{
				// Digits are written from the low end. For example, 305 puts id 905 in slot 0, 900
				// in slot 1 and 903 in slot 2. A negative value draws nothing, because the loop
				// needs score > 0.
				for (var col = 0; score > 0 && (col < MaxScoreCol); score /= 10, col++)
				{
					var max = score % 10;

					// IDは0ベースなので、現状フォントの7*16の開始ポイントを足して参照する
					var container = imgScore[col];
					container.ReadFile(atxImage, name, baseid + max);
					container.Status.IsDisplay = true;
					container.UpdateStatus();
				}
			}

			// 0の時だけ特殊処理
			if (hiscore == 0)
			{
				var container = imgHiScore[0];
				container.ReadFile(atxImage, name, baseid);
				container.Status.IsDisplay = true;
				container.UpdateStatus();
			}
			else
			{
				// ハイスコア処理
				for (var col = 0; hiscore > 0 && (col < MaxScoreCol); hiscore /= 10, col++)
				{
					// The same digit split as the score row, written into the high score slots.
					var max = hiscore % 10;

					// IDは0ベースなので、現状フォントの7*16の開始ポイントを足して参照する
					var container = imgHiScore[col];
					container.ReadFile(atxImage, name, baseid + max);
					container.Status.IsDisplay = true;
					container.UpdateStatus();
				}
			}
		}

		/// <summary>
		/// アニメーション用スコアSEを鳴らす
		/// </summary>
		void PlaySE()
		{
			// Stopping first means each count step starts the sound from the beginning.
			AudioManager.Instance.Stop(seChannel);
			AudioManager.Instance.Play(seChannel, false);
		}
	}
}
