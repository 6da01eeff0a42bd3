/*
 * Builds and animates a minigame result screen from one image atlas. LoadImages creates every
 * sprite and the three buttons and must run before SetPoint, SetHiScore or either animation,
 * because the digit-drawing helpers use the sprites without null checks. After SetCount and
 * SetPoint fill the per-entry tables, AnimateCount makes Update count each entry up and add its
 * points into the running score. AnimateRank then zooms the rank image into place. Both animations
 * share one delay timer, and every Update ends by pushing changed sprite status through
 * CheckUpdateImage.
 */
using UnityEngine;
using DalraDor;

//////////////////////////////////////////////////
// リザルト
//////////////////////////////////////////////////
namespace DalraDor.AddOn.MiniGameLP02
{
	public class UIResult : UIBase
	{
		/// <summary>
		/// Used as the size of Count and Point and as the second (digit-slot) dimension of the
		/// digit grids. The first grid index is the entry, the same index that Count and Point use.
		/// </summary>
		private const int MaxCol = 6;
		private const int MaxLevel = 6;

		// 基準プライオリティ
		private const float basePriority = 300.0f;

		// 画像一覧
		private CsGraphicMeshContainer[,] imgCount = new CsGraphicMeshContainer[MaxLevel, MaxCol];
		/// <summary>
		/// Point digits: imgPoint[lv, i] sits at atlas position 600+lv*10+(5-i), so slot order runs
		/// opposite to imgCount.
		/// </summary>
		private CsGraphicMeshContainer[,] imgPoint = new CsGraphicMeshContainer[MaxLevel, MaxCol];
		/// <summary>
		/// Eighteen digit slots each for score and high score. The const is declared further down,
		/// which C# allows.
		/// </summary>
		private CsGraphicMeshContainer[]  imgScore = new CsGraphicMeshContainer[MaxScoreCol];
		private CsGraphicMeshContainer[]  imgHiScore = new CsGraphicMeshContainer[MaxScoreCol];
		private CsGraphicMeshContainer imgBg;
		private CsGraphicMeshContainer imgChar;
		/// <summary>
		/// Null until LoadImages allocates its seven entries.
		/// </summary>
		private CsGraphicMeshContainer[] imgScoreBG;
		private CsGraphicMeshContainer imgRank;
		/// <summary>
		/// Shared atlas that every later ReadFile call uses to swap digit graphics.
		/// </summary>
		private AtxImage atxImage = null;

		// ボタン群
		private UIResultButton[] resultButton = null;

		// スコア関連
		private const int	MaxScoreCol = 18;
		/// <summary>
		/// Per-entry hit counts; they are only drawn while AnimateCount runs.
		/// </summary>
		private int[] Count = new int[MaxCol];
		private int[] Point = new int[MaxCol];
		/// <summary>
		/// Points from finished entries. ScoreWork holds the partial amount added so far for the
		/// entry currently counting up.
		/// </summary>
		private int Score;
		private int HiScore;
		private int ScoreWork;

		private bool isAnimateCount = false;
		/// <summary>
		/// -1 means the current entry has not started; its first tick shows 0.
		/// </summary>
		private int currentCount = 0;
		private int currentCountCol = 0;
		private const float DelayTime = 0.5f;

		// ランク
		private bool isAnimateRank = false;
		/// <summary>
		/// The rank scale shrinks from ScaleRankStart to 1 over ScaleRankTime seconds while the
		/// image slides onto posRank.
		/// </summary>
		private float scaleRank;
		private const float ScaleRankTime = 1.0f;
		private const float ScaleRankStart = 2.0f;
		private float scaleRankPass = 0;
		private Vector2 posRank;

		/// <summary>
		/// Shared by both animations: the rank animation first waits out whatever the count
		/// animation left, such as the 0.5 s set when the last entry completes.
		/// </summary>
		private float delayAnimate = 0.0f;

		public UIResult(UIManager manager) : base(manager)
		{
		}

		// 初期化
		public override void Initialize()
		{
			isAnimateCount = false;
			// Score, HiScore and the tables are kept; AnimateCount and SetHiScore reset what they
			// need.
			ScoreWork = 0;
		}

		// 開放処理
		public override void Dispose()
		{
			ReleaseImages();
		}

		// 画像をロード
		public void LoadImages(int rank)
		{
			string imageName = UIManager.resultImageName;

			atxImage = uiManager.LoadImage(imageName);
			// Through LoadImage, priority 0 gives packing key 500, priority 50 and anchor z 300.
			imgBg = LoadImage(atxImage, imageName, 0, 0);
			imgChar = LoadImage(atxImage, imageName, 20, 1);
			imgScoreBG = new CsGraphicMeshContainer[7];
			for (int col=0; col<7; col++)
			{
				// Score backgrounds use atlas ids 10 to 16 at priorities 5 to 11.
				imgScoreBG[col] = LoadImage(atxImage, imageName, 10 + col, 5 + col);
			}
			// The rank picks atlas image 50+rank; its resting position is read from atlas entry 60
			// and stored for the slide-in.
			imgRank = LoadImage(atxImage, imageName, 50+rank, 20);
			posRank = uiManager.GetImagePos(imageName, 60);
			imgRank.Status.Position = new Vector3(posRank.x, posRank.y, 0);

			// ボタン類
			resultButton = new UIResultButton[3];
			for (int lv=0; lv<3; lv++)
			{
				resultButton[lv] = new UIResultButton(uiManager);
				resultButton[lv].Initialize();
				// Index 0 is retry, 1 tweet and 2 exit, matching the IsPush methods. Ids are 100,
				// 200 and 300, with priorities 450, 460 and 470.
				resultButton[lv].MakeButton((lv+1)*100, 450+lv*10);
			}

			// 1~9 回数
			for (int lv=0; lv<6; lv++)
			{
				for (int col=0; col<6; col++)
				{
					// Atlas id encodes entry and slot; for example, lv 2, col 3 gives 523,
					// registered under key 1023. No graphic is read yet, because UpdateCount
					// assigns one per digit later.
					int id = 500 + (lv*10) + col;
					float srcPri = 70;

					Vector2 p1 = uiManager.GetImagePos(imageName, id);
					int imgPos = col;
					imgCount[lv, imgPos] = new CsGraphicMeshContainer();
					imgCount[lv, imgPos].enableStencil = false;
					imgCount[lv, imgPos].Status.Position = new Vector3(p1.x, p1.y, 0);
					Vector3 anvhi = Vector3.zero;
					anvhi.z = basePriority - srcPri;
					imgCount[lv, imgPos].Status.Anchor = anvhi;
					uiManager.imgPacking.AddMesh(id+500, srcPri, imgCount[lv, imgPos]);
				}
			}
			for (int lv=0; lv<6; lv++)
			{
				for (int col=0; col<6; col++)
				{
					int id = 600 + (lv*10) + col;
					float srcPri = 70;

					Vector2 p1 = uiManager.GetImagePos(imageName, id);
					// Reversed slot, so UpdatePoint's most significant digit, written to slot 0,
					// lands at atlas position col 5.
					int imgPos = 5-col;
					imgPoint[lv, imgPos] = new CsGraphicMeshContainer();
					imgPoint[lv, imgPos].enableStencil = false;
					imgPoint[lv, imgPos].Status.Position = new Vector3(p1.x, p1.y, 0);
					Vector3 anvhi = Vector3.zero;
					anvhi.z = basePriority - srcPri;
					imgPoint[lv, imgPos].Status.Anchor = anvhi;
					uiManager.imgPacking.AddMesh(id+500, srcPri, imgPoint[lv, imgPos]);
				}
			}

			// スコア
			for (int col=0; col<MaxScoreCol; col++)
			{
				// Score slots use atlas positions 700 to 717 and high-score slots 750 to 767, in
				// the same order as the slots.
				int id = 700 + col;
				float srcPri = 70;

				Vector2 p1 = uiManager.GetImagePos(imageName, id);
				int imgPos = col;
				imgScore[imgPos] = new CsGraphicMeshContainer();
				imgScore[imgPos].enableStencil = false;
				imgScore[imgPos].Status.Position = new Vector3(p1.x, p1.y, 0);
				Vector3 anvhi = Vector3.zero;
				anvhi.z = basePriority - srcPri;
				imgScore[imgPos].Status.Anchor = anvhi;
				uiManager.imgPacking.AddMesh(id+500, srcPri, imgScore[imgPos]);
			}
			for (int col=0; col<MaxScoreCol; col++)
			{
				int id = 750 + col;
				float srcPri = 70;

				Vector2 p1 = uiManager.GetImagePos(imageName, id);
				int imgPos = col;
				imgHiScore[imgPos] = new CsGraphicMeshContainer();
				imgHiScore[imgPos].enableStencil = false;
				imgHiScore[imgPos].Status.Position = new Vector3(p1.x, p1.y, 0);
				Vector3 anvhi = Vector3.zero;
				anvhi.z = basePriority - srcPri;
				imgHiScore[imgPos].Status.Anchor = anvhi;
				uiManager.imgPacking.AddMesh(id+500, srcPri, imgHiScore[imgPos]);
			}

			// Hides everything, so nothing shows until the setters or animations turn sprites on.
			Reset();
		}

		// 画像を開放
		public void ReleaseImages()
		{
			// Each field is nulled after disposal, so a second call skips what is already
			// released.
			if (imgBg != null)
			{
				imgBg.Dispose();
				imgBg = null;
			}
			if (imgChar != null)
			{
				imgChar.Dispose();
				imgChar = null;
			}
			if (imgScoreBG != null)
			{
				foreach (var i in imgScoreBG)
				{
					i.Dispose();
				}
				imgScoreBG = null;
			}
			if (imgRank != null)
			{
				imgRank.Dispose();
				imgRank = null;
			}

			for (int lv=0; lv<MaxLevel; lv++)
			{
				for (int col=0; col<MaxCol; col++)
				{
					if (imgPoint[lv, col] != null)
					{
						imgPoint[lv, col].Dispose();
						imgPoint[lv, col] = null;
					}
					if (imgCount[lv, col] != null)
					{
						imgCount[lv, col].Dispose();
						imgCount[lv, col] = null;
					}
				}
			}

			for (int col=0; col<MaxScoreCol; col++)
			{
				if (imgScore[col] != null)
				{
					imgScore[col].Dispose();
					imgScore[col] = null;
				}
				if (imgHiScore[col] != null)
				{
					imgHiScore[col].Dispose();
					imgHiScore[col] = null;
				}
			}

			// Buttons are disposed through their own Dispose and then dropped.
			if (resultButton != null)
			{
				for (int i=0; i<3; i++)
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

		// 画像を読み込む
		private CsGraphicMeshContainer LoadImage(AtxImage atx, string name, int id, int pri)
		{ 
			// Reads graphic id from the atlas. The anchor z is 300 minus pri, so a higher pri
			// gives a smaller z. It is registered under key 500+pri with priority 50+pri.
			CsGraphicMeshContainer image = new CsGraphicMeshContainer();
			image.enableStencil = false;
			image.ReadFile(atx, name, id);
			Vector3 anvhi = Vector3.zero;
			anvhi.z = basePriority - pri;
			image.Status.Anchor = anvhi;
			uiManager.imgPacking.AddMesh(500+pri, 50+pri, image);
			return image;
		}

		// 更新
		public override void Update(float deltaTime)
		{
			if (isAnimateCount)
			{
				delayAnimate -= deltaTime;
				if (delayAnimate <= 0)
				{
					// Trace with Count 3 and Point 1500. The ticks show 0, 1, 2 and 3 while
					// ScoreWork goes 500, 1000 and 1500. The next tick adds 1500 to Score and
					// moves on. Steps run every frame once the delay has expired; only finishing
					// an entry sets the 0.5 s pause.
					int count = Count[currentCountCol];
					if (currentCount == count)
					{
						Score += Point[currentCountCol];
						if (Score > HiScore)
							HiScore = Score;
						UpdateScore(Score, HiScore);
						ScoreWork = 0;
						currentCountCol++;
						// -1 makes the next entry's first tick show 0 before any points accrue.
						currentCount = -1;
						if (currentCountCol >= MaxCol)
						{
							isAnimateCount = false;
						}
						delayAnimate = DelayTime;
					}
					else
					{
						currentCount++;
						UpdateCount(currentCountCol, currentCount);
						// Skipping zero also keeps a count of 0 from dividing by zero; that entry
						// shows 0 and completes on the next tick.
						if (currentCount > 0)
						{
							// Integer steps: Point 1000 with count 3 gives 10/3=3, so 300 per step
							// reaching 900. The full 1000 is added when the entry completes.
							// Points under 100 add nothing per step.
							ScoreWork += (Point[currentCountCol]/100) / count * 100;
							if ((Score + ScoreWork) > HiScore)
								HiScore = Score + ScoreWork;
						}
						UpdateScore(Score + ScoreWork, HiScore);
					}
				}
			}

			if (isAnimateRank)
			{
				delayAnimate -= deltaTime;
				if (delayAnimate <= 0)
				{
					scaleRankPass += deltaTime;
					// Clamping makes the last frame land exactly on scale 1 and offset 0.
					if (scaleRankPass >= ScaleRankTime)
					{
						scaleRankPass = ScaleRankTime;
						isAnimateRank = false;
					}
					scaleRank = Mathf.Lerp(ScaleRankStart, 1.0f, scaleRankPass/ScaleRankTime);
					Vector3 scale = new Vector3(scaleRank, scaleRank, 1.0f);
					imgRank.Status.Scale = scale;
					imgRank.Status.IsDisplay = true;
					// The offset runs from (-157,-172) to zero; at 0.5 s the scale is 1.5 and the
					// offset (-78.5,-86).
					float x = Mathf.Lerp(-157.0f, 0.0f, scaleRankPass/ScaleRankTime);
					float y = Mathf.Lerp(-172.0f, 0.0f, scaleRankPass/ScaleRankTime);
					Vector3 pos = posRank;
					pos.x += x;
					pos.y += y;
					pos.z = imgRank.Status.Position.z;
					imgRank.Status.Position = pos;
				}
			}

			CheckUpdateImage();
			if (resultButton != null)
			{
				for (int i=0; i<3; i++)
				{
					if (resultButton[i] != null)
					{
						resultButton[i].Update(deltaTime);
					}
				}
			}
		}

		// 画像更新
		private void CheckUpdateImage()
		{ 
			// 背景
			if (imgBg != null && imgBg.Status.IsUpdate)
			{
				// A sprite's status is pushed to its mesh only when its status reports a pending
				// update.
				imgBg.UpdateStatus();
			}
			if (imgChar != null &&imgChar.Status.IsUpdate)
			{
				imgChar.UpdateStatus();
			}
			if (imgScoreBG != null)
			{
				foreach (var i in imgScoreBG)
				{
					if (i != null && i.Status.IsUpdate)
					{
						i.UpdateStatus();
					}
				}
			}
			if (imgRank != null && imgRank.Status.IsUpdate)
			{
				imgRank.UpdateStatus();
			}

			if (imgPoint != null)
			{
				for (int x=imgPoint.GetLowerBound(0); x<=imgPoint.GetUpperBound(0); x++)
				{
					for (int y=imgPoint.GetLowerBound(1); y<=imgPoint.GetUpperBound(1); y++)
					{
						CsGraphicMeshContainer i = imgPoint[x, y];
						if (i != null && i.Status.IsUpdate)
						{
							i.UpdateStatus();
						}
					}
				}
			}
			if (imgCount != null)
			{
				for (int x=imgCount.GetLowerBound(0); x<=imgCount.GetUpperBound(0); x++)
				{
					for (int y=imgCount.GetLowerBound(1); y<=imgCount.GetUpperBound(1); y++)
					{
						CsGraphicMeshContainer i = imgCount[x, y];
						if (i != null && i.Status.IsUpdate)
						{
							i.UpdateStatus();
						}
					}
				}
			}

			if (imgScore != null)
			{
				foreach (var i in imgScore)
				{
					if (i != null && i.Status.IsUpdate)
					{
						i.UpdateStatus();
					}
				}
			}
			if (imgHiScore != null)
			{
				foreach (var i in imgHiScore)
				{
					if (i != null && i.Status.IsUpdate)
					{
						i.UpdateStatus();
					}
				}
			}
		}

		// 色を設定
		public override void SetAlpha(float alpha)
		{
			// Only the background, character, score backgrounds, rank and buttons fade; digit
			// sprites keep their color.
			Color color = Color.white;
			color.a = alpha;
			if (imgBg != null)
			{
				imgBg.Status.Color = color;
			}
			if (imgChar != null)
			{
				imgChar.Status.Color = color;
			}
			if (imgScoreBG != null)
			{
				foreach (var i in imgScoreBG)
				{
					i.Status.Color = color;
				}
			}
			if (imgRank != null)
			{
				imgRank.Status.Color = color;
			}

			if (resultButton != null)
			{
				for (int i=0; i<3; i++)
				{
					if (resultButton[i] != null)
					{
						resultButton[i].SetAlpha(alpha);
					}
				}
			}
		}
		
		// 表示を変更
		public override void SetDisp(bool disp)
		{
			if (imgBg != null)
			{
				imgBg.Status.IsDisplay = disp;
			}
			if (imgChar != null)
			{
				imgChar.Status.IsDisplay = disp;
			}
			if (imgScoreBG != null)
			{
				foreach (var i in imgScoreBG)
				{
					i.Status.IsDisplay = disp;
				}
			}
			if (imgRank != null)
			{
				// The rank stays hidden whatever disp is; the rank animation turns it on.
				imgRank.Status.IsDisplay = false;
			}
			
			if (resultButton != null)
			{
				for (int i=0; i<3; i++)
				{
					if (resultButton[i] != null)
					{
						resultButton[i].SetDisp(disp);
					}
				}
			}
		}

		// リセット
		public override void Reset()
		{
			if (imgBg != null)
			{
				imgBg.Status.IsDisplay = false;
			}
			if (imgChar != null)
			{
				imgChar.Status.IsDisplay = false;
			}
			if (imgScoreBG != null)
			{
				foreach (var i in imgScoreBG)
				{
					i.Status.IsDisplay = false;
				}
			}
			if (imgRank != null)
			{
				imgRank.Status.IsDisplay = false;
			}

			// This flush runs before the digit sprites are hidden below.
			CheckUpdateImage();

			if (resultButton != null)
			{
				for (int i=0; i<3; i++)
				{
					if (resultButton[i] != null)
					{
						resultButton[i].Reset();
					}
				}
			}

			if (imgCount != null)
			{
				for (int x=imgCount.GetLowerBound(0); x<=imgCount.GetUpperBound(0); x++)
				{
					for (int y=imgCount.GetLowerBound(1); y<=imgCount.GetUpperBound(1); y++)
					{
						CsGraphicMeshContainer i = imgCount[x, y];
						if (i != null)
						{
							i.Status.IsDisplay = false;
						}
					}
				}
			}
			if (imgPoint != null)
			{
				for (int x=imgPoint.GetLowerBound(0); x<=imgPoint.GetUpperBound(0); x++)
				{
					for (int y=imgPoint.GetLowerBound(1); y<=imgPoint.GetUpperBound(1); y++)
					{
						CsGraphicMeshContainer i = imgPoint[x, y];
						if (i != null)
						{
							i.Status.IsDisplay = false;
						}
					}
				}
			}
			if (imgScore != null)
			{
				foreach (var i in imgScore)
				{
					if (i != null)
					{
						i.Status.IsDisplay = false;
					}
				}
			}
			if (imgHiScore != null)
			{
				foreach (var i in imgHiScore)
				{
					if (i != null)
					{
						i.Status.IsDisplay = false;
					}
				}
			}
		}


		// ボタンを有効化
		public void EnableButton(bool enable)
		{
			if (resultButton != null)
			{
				for (int i=0; i<3; i++)
				{
					if (resultButton[i] != null)
					{
						resultButton[i].EnableButton(enable);
					}
				}
			}
		}

		// ボタンを押したかどうか取得
		public bool IsPushRetry()
		{
			// Each query is false until LoadImages has created the buttons.
			return resultButton != null && resultButton[0] != null && resultButton[0].IsPush();
		}
		public bool IsPushTweet()
		{
			return resultButton != null && resultButton[1] != null && resultButton[1].IsPush();
		}
		public bool IsPushExit()
		{
			return resultButton != null && resultButton[2] != null && resultButton[2].IsPush();
		}

		// コンボ数を設定
		public void SetCount(int col, int count)
		{
			// An out-of-range entry is ignored. Nothing is redrawn here, unlike SetPoint.
			if (col >= 0 && col < MaxCol)
			{
				Count[col] = count;
			}
		}

		// 得点を設定
		public void SetPoint(int col, int count)
		{
			if (col >= 0 && col < MaxCol)
			{
				Point[col] = count;
				// Draws immediately, so the point table is visible before the count animation.
				UpdatePoint(col, count);
			}
		}

		// 得点を設定
		public void SetHiScore(int score)
		{
			HiScore = score;
			// Shows the high score with the current score drawn as 0.
			UpdateScore(0, HiScore);
		}

		// 演出
		public void AnimateCount()
		{
			isAnimateCount = true;
			currentCountCol = 0;
			// Starts before the first entry so that its first tick displays 0; delay 0 makes that
			// tick happen on the next Update.
			currentCount = -1;
			Score = 0;
			delayAnimate = 0.0f;
		}

		// 演出中？
		public bool IsAnimateCount()
		{
			return isAnimateCount;
		}

		// ランクの演出
		public void AnimateRank()
		{
			isAnimateRank = true;
			scaleRankPass = 0.0f;
			// delayAnimate is not reset here, so any remaining delay is waited out first.
			scaleRank = ScaleRankStart;
		}

		// ランクの演出中？
		public bool IsAnimateRank()
		{
			return isAnimateRank;
		}

		// コンボ数を更新
		private void UpdateCount(int col, int count)
		{
			string imageName = UIManager.resultImageName;
			int p;
			for (int i=0; i<MaxCol; i++)
			{
				// Clears all six slots first so a shorter number leaves no stale digits.
				imgCount[col, i].Status.IsDisplay = false;
			}
			// Digit graphics are atlas ids 800 to 809; zero is drawn as a single 800 in slot 0.
			p = 800;
			if (count == 0)
			{
				CsGraphicMeshContainer img = imgCount[col, 0];
				img.ReadFile(atxImage, imageName, p);
				img.Status.IsDisplay = true;
				img.UpdateStatus();
			}
			else
			{ 
				// Least significant digit goes in slot 0; for example, 47 puts 7 (807) in slot 0
				// and 4 (804) in slot 1. Digits past the sixth are dropped.
				for (int i=0; i<MaxCol && count > 0;count/=10, i++)
				{
					int num = count%10;
					CsGraphicMeshContainer img = imgCount[col, i];
					img.ReadFile(atxImage, imageName, p + num);
					img.Status.IsDisplay = true;
					img.UpdateStatus();
				}
			}
		}

		// ポイントを更新
		private void UpdatePoint(int col, int count)
		{
			string imageName = UIManager.resultImageName;
			int p;
			int i;
			for (i=0; i<MaxCol; i++)
			{
				imgPoint[col, i].Status.IsDisplay = false;
			}
			p = 800;
			if (count == 0)
			{
				CsGraphicMeshContainer img = imgPoint[col, 0];
				img.ReadFile(atxImage, imageName, p);
				img.Status.IsDisplay = true;
				img.UpdateStatus();
			}
			else
			{
				// Counts digits and finds the top place value; 1500 gives 4 digits and divider
				// 1000.
				int num_of_digits = 1;
				long tmp = count;
				int divider = 1;
				while((tmp/=10)!=0)
				{
					divider *= 10;
					num_of_digits++;
				}

				for (i=0; i<MaxCol && i<num_of_digits; i++)
				{
					// Peels digits from the top: 1500 writes 1, 5, 0 and 0 into slots 0 to 3.
					// Beyond six digits only the top six are drawn.
					int num = count/divider;
					CsGraphicMeshContainer img = imgPoint[col, i];
					img.ReadFile(atxImage, imageName, p + num);
					img.Status.IsDisplay = true;
					img.UpdateStatus();
					count%=divider;
					divider/=10;
				}
			}
		}

		// スコアを更新
		private void UpdateScore(int score, int hiscore)
		{
			string imageName = UIManager.resultImageName;
			int p;
			for (int i=0; i<MaxScoreCol; i++)
			{
				imgScore[i].Status.IsDisplay = false;
				imgHiScore[i].Status.IsDisplay = false;
			}
			// Score digits are atlas ids 900 to 909. Both rows are cleared and redrawn on every
			// call, ones digit in slot 0.
			p = 900;
			if (score == 0)
			{
				CsGraphicMeshContainer img = imgScore[0];
				img.ReadFile(atxImage, imageName, p);
				img.Status.IsDisplay = true;
				img.UpdateStatus();
			}
			else
			{ 
				// Only the local copy of score is divided down; the caller's value is unchanged.
				for (int i=0; i<MaxScoreCol && score > 0; score/=10, i++)
				{
					int num = score%10;
					CsGraphicMeshContainer img = imgScore[i];
					img.ReadFile(atxImage, imageName, p + num);
					img.Status.IsDisplay = true;
					img.UpdateStatus();
				}
			}

			if (hiscore == 0)
			{
				CsGraphicMeshContainer img = imgHiScore[0];
				img.ReadFile(atxImage, imageName, p);
				img.Status.IsDisplay = true;
				img.UpdateStatus();
			}
			else
			{ 
				for (int i=0; i<MaxScoreCol && hiscore > 0; hiscore/=10, i++)
				{
					int num = hiscore%10;
					CsGraphicMeshContainer img = imgHiScore[i];
					img.ReadFile(atxImage, imageName, p + num);
					img.Status.IsDisplay = true;
					img.UpdateStatus();
				}
			}
		}
	}
}
