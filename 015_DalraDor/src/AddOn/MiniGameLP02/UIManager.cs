/*
 * Owns every part of the mini game's screen, one object per UI value, and passes game events on to
 * them. Initialize keeps the parent game object, builds the shared mesh packer imgPacking and
 * creates the parts; each part initializes at once, so it can use imgPacking, mainGame and
 * LoadImage from inside its own Initialize. Image files are read once and cached by lower-case
 * name for all parts. Game code calls the forwarding methods, which do nothing when the part is
 * absent and otherwise cast it to its class. Update, Reset and Dispose go over all parts in
 * dictionary order.
 */
using DalraDor;
using DalraDor.File;
using System;
using System.Collections.Generic;
using UnityEngine;
using static DalraDor.AddOn.MiniGameLP02.UIManager;

namespace DalraDor.AddOn.MiniGameLP02
{
	public class UIManager
	{
		/// <summary>
		/// One part per key; Dictionary.Add throws if the same UI value is added twice.
		/// </summary>
		private Dictionary<UI, UIBase> uiContents = new Dictionary<UI, UIBase>();

		/// <summary>
		/// Whatever ReadAtxImage returns, null included, is cached, so later calls for the same
		/// name return it without reading again.
		/// </summary>
		private Dictionary<string, AtxImage> imageMap = new Dictionary<string, AtxImage>();

		public LP02MiniGameMain mainGame { get; private set; }
		public CsGraphicMeshPacking imgPacking { get; private set; }

		/// <summary>
		/// Shared by the parts both as image file names and as block names inside those images.
		/// </summary>
		public static string mainImageName { get; private set; } = $"minigame";
		public static string gauge1ImageName { get; private set; } = $"minigame_gauge1";
		public static string gauge2ImageName { get; private set; } = $"minigame_gauge2";
		public static string gauge3ImageName { get; private set; } = $"minigame_gauge3";
		public static string hitMarkImageName { get; private set; } = $"minigame_hit";
		public static string hitMarkImageName2 { get; private set; } = $"minigame_hit2";
		public static string hitMarkImageName3 { get; private set; } = $"minigame_hit3";
		public static string resultImageName { get; private set; } = $"minigame_result_tr";

		public void Initialize(LP02MiniGameMain parent)
		{
			// Set before any part is created, because parts parent their objects to
			// mainGame.transform during Initialize.
			mainGame = parent;
			// Created before the parts, since parts such as UIMissionGauge and UIPoint add meshes
			// to it.
			imgPacking = new CsGraphicMeshPacking();
			imgPacking.SetMaterial("CommonImageStencilMaterial", "CommonImageNoStencilMaterial");
			Vector3 pos = Vector3.zero;
			pos.z = 500;
			imgPacking.Status.Position = pos;
			imgPacking.Status.IsDisplay = true;
			imgPacking.BaseGameObject.name = "UI";
			imgPacking.BaseGameObject.transform.SetParent(parent.transform, false);

			// Result is not among these parts; it appears only if AddUIPart(UI.Result) is called
			// later.
			AddUIPart(UI.TopMask);
			AddUIPart(UI.Main);
			AddUIPart(UI.Bg);
			AddUIPart(UI.Chain);
			AddUIPart(UI.CountDown);
			AddUIPart(UI.Time);
			AddUIPart(UI.Score);
			AddUIPart(UI.Tension);
			AddUIPart(UI.Bomb);
			AddUIPart(UI.HitMark);
			AddUIPart(UI.Point);
			AddUIPart(UI.MissionGauge);
			AddUIPart(UI.Bonus);

		}

		public void Dispose()
		{
			// Parts are disposed before imgPacking because disposing them releases their meshes
			// from it, as UIPoint's nodes do.
			foreach (UIBase ui in uiContents.Values)
			{
				if (ui != null)
				{
					ui.Dispose();
				}
			}
			uiContents.Clear();

			if (imgPacking != null)
			{
				imgPacking.Dispose();
				imgPacking = null;
			}
			foreach (var atx in imageMap)
			{
				if (atx.Value != null)
				{
					atx.Value.Dispose();
				}
			}
			imageMap.Clear();
		}

		public void Update(float deltaTime)
		{
			foreach (UIBase ui in uiContents.Values)
			{
				if (ui != null)
				{
					ui.Update(deltaTime);
				}
			}
		}

		public AtxImage LoadImage(string filename)
		{
			// Lower-casing lets "MiniGame" and "minigame" share one cache entry; a null name
			// returns null.
			filename = filename?.ToLower();
			if (filename == null)
				return null;

			if (imageMap.ContainsKey(filename))
			{
				return imageMap[filename];
			}
			global::DalraDor.File.FileManager fmanager = global::SingletonClass<global::DalraDor.File.FileManager>.Instance;
			AtxImage atx = null;

			// Without a FileManager nothing is cached, so the next call tries to read again.
			if (fmanager != null)
			{
				atx = fmanager.ReadAtxImage("IMAGE", filename, true);
				imageMap.Add(filename, atx);
			}
			return atx;
		}

		public void AddUIPart(UI ui)
		{
			UIBase add = null;
			// A value with no case leaves add null, and nothing is stored.
			switch (ui)
			{
				case UI.TopMask:
					add = new UITopMask(this);
					break;
				case UI.Main:
					add = new UIMain(this);
					break;
				case UI.Bg:
					add = new UIBg(this);
					break;
				case UI.Chain:
					add = new UIChain(this);
					break;
				case UI.CountDown:
					add = new UICountDown(this);
					break;
				case UI.Time:
					add = new UITime(this);
					break;
				case UI.Score:
					add = new UIScore(this);
					break;
				case UI.Tension:
					add = new UITension(this);
					break;
				case UI.Point:
					add = new UIPoint(this);
					break;
				case UI.Bomb:
					add = new UIBomb(this);
					break;
				case UI.HitMark:
					add = new UIHitMark(this);
					break;
				case UI.MissionGauge:
					add = new UIMissionGauge(this);
					break;
				case UI.Bonus:
					add = new UIBonus(this);
					break;
				case UI.Result:
					add = new UIResultTr(this);
					break;
			}

			if (add != null)
			{
				// Stored before Initialize, so the part can already be reached through GetUI while
				// it initializes.
				uiContents.Add(ui, add);
				add.Initialize();
			}

		}

		public void DeletePart(UI ui)
		{
			if (uiContents.ContainsKey(ui))
			{
				// After removal the forwarding methods for this part do nothing.
				uiContents[ui].Dispose();
				uiContents.Remove(ui);
			}
		}

		public void ChangeMainVisualImage(string dif, bool fade)
		{
			// AddUIPart always pairs UI.Main with UIMain, so this cast matches.
			if (uiContents.ContainsKey(UI.Main))
			{
				(uiContents[UI.Main] as UIMain).ChangeVisual(dif, fade);
			}
		}

		public void ChangeClickableMap(string map)
		{
			if (uiContents.ContainsKey(UI.Main))
			{
				(uiContents[UI.Main] as UIMain).ChangeClickableMap(map);
			}
		}

		public Vector2 GetImagePos(string filename, int id)
		{
			AtxImage atx = LoadImage(filename);
			if (atx != null)
			{
				// The block is looked up by the name as passed, though the cache key is its
				// lower-case form.
				LayoutInfo.BlockInfo block = atx.GetBlockInfo(filename, id);
				if (block != null)
				{
					return new Vector2(block.offsetX, block.offsetY);
				}
			}
			// Zero also stands for a missing image or block, so it cannot be told apart from a
			// real offset of (0, 0).
			return Vector2.zero;
		}

		public Vector2 GetImageSize(string filename, int id)
		{
			AtxImage atx = LoadImage(filename);
			if (atx != null)
			{
				LayoutInfo.BlockInfo block = atx.GetBlockInfo(filename, id);
				if (block != null)
				{
					return new Vector2(block.width, block.height);
				}
			}
			return Vector2.zero;
		}

		public UIBase GetUI(UI ui)
		{
			if (uiContents.ContainsKey(ui))
			{
				return uiContents[ui];
			}
			return null;
		}

		public bool IsOnCursor(Vector2 pos)
		{
			// Stops at the first part that reports the cursor over it.
			foreach (UIBase ui in uiContents.Values)
			{
				if (ui != null)
				{
					if (ui.IsOnCursor(pos))
						return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Each argument is handled on its own: type &gt;= 0 adds a hit mark, point &gt; 0 adds a
		/// floating number, and mission &gt; 0 fills the gauge. The score gets point on every call,
		/// zero included; for example Action(2, pos, 0, 0) shows a mark and adds 0 to the score.
		/// </summary>
		public void Action(int type, Vector2 pos, int point, int mission)
		{
			if (type >= 0)
			{
				if (uiContents.ContainsKey(UI.HitMark))
				{
					(uiContents[UI.HitMark] as UIHitMark).AddMark(type, pos);
				}
			}
			if (point > 0)
			{
				if (uiContents.ContainsKey(UI.Point))
				{
					(uiContents[UI.Point] as UIPoint).AddPoint(type, point, pos);
				}
			}
			if (uiContents.ContainsKey(UI.Score))
			{
				(uiContents[UI.Score] as UIScore).AddScore(point);
			}
			if (mission > 0)
			{
				if (uiContents.ContainsKey(UI.MissionGauge))
				{
					(uiContents[UI.MissionGauge] as UIMissionGauge).AddMission(mission);
				}
			}
		}

		public void ChangeLevel(int level)
		{
			if (uiContents.ContainsKey(UI.MissionGauge))
			{
				(uiContents[UI.MissionGauge] as UIMissionGauge).SetLevel(level);
			}
		}

		public void CountDown(int no)
		{
			if (uiContents.ContainsKey(UI.CountDown))
			{
				(uiContents[UI.CountDown] as UICountDown).CountDown(no);
			}
		}


		public int GetPartsID(Vector2 pos)
		{
			if (uiContents.ContainsKey(UI.Main) == false)
				return -1;
			return (uiContents[UI.Main] as UIMain).GetMapID(pos);
		}

		public void SetUIAlpha(UI ui, float alpha)
		{
			if (uiContents.ContainsKey(ui))
			{
				uiContents[ui].SetAlpha(alpha);
			}
		}

		public void SetUIDisp(UI ui, bool disp)
		{
			if (uiContents.ContainsKey(ui))
			{
				uiContents[ui].SetDisp(disp);
			}
		}

		public void SetTopMaskAlpha(float alpha)
		{
			if (uiContents.ContainsKey(UI.TopMask))
			{
				uiContents[UI.TopMask].SetAlpha(alpha);
			}
		}

		public void SetTime(float time)
		{
			if (uiContents.ContainsKey(UI.Time))
			{
				(uiContents[UI.Time] as UITime).SetTime(time);
			}
		}

		public void SetChain(int max, int count)
		{
			if (uiContents.ContainsKey(UI.Chain))
			{
				UIChain chain = (uiContents[UI.Chain] as UIChain);
				// max 0 clears the chain and returns before the bonus check. SetChain(5, 5) draws
				// the chain and then shows the bonus; SetChain(5, 3) draws the chain only.
				if (max == 0)
				{
					chain.Clear();
					return;
				}
				else
				{
					chain.SetChain(max, count);
				}
				if (max == count)
				{
					// GetUI returns null once Bonus has been deleted, so the check skips the
					// bonus.
					UIBonus bonus = (GetUI(UI.Bonus) as UIBonus);
					if (bonus != null)
					{
						bonus.DispBonus();
					}
				}
			}
		}

		public int GetTension()
		{
			int level = 0;
			if (uiContents.ContainsKey(UI.Tension))
			{
				// Returns 0 when the Tension part is missing.
				level = (uiContents[UI.Tension] as UITension).currentLevel;
			}
			return level;
		}

		public void AddTension(int add)
		{
			if (uiContents.ContainsKey(UI.Tension))
			{
				(uiContents[UI.Tension] as UITension).AddLevel(add);
			}
		}

		public void ClearTension()
		{
			if (uiContents.ContainsKey(UI.Tension))
			{
				(uiContents[UI.Tension] as UITension).SetLevel(0);
			}
		}

		public long GetScore()
		{
			long score = 0;
			if (uiContents.ContainsKey(UI.Score))
			{
				score = (uiContents[UI.Score] as UIScore).currentScore;
			}
			return score;
		}

		public long GetMission()
		{
			long mission = 0;
			if (uiContents.ContainsKey(UI.MissionGauge))
			{
				mission = (uiContents[UI.MissionGauge] as UIMissionGauge).currentMission;
			}
			return mission;
		}

		public void Reset()
		{
			foreach (UIBase ui in uiContents.Values)
			{
				if (ui != null)
				{
					ui.Reset();
				}
			}
		}

		public void PlayMain()
		{
			if (uiContents.ContainsKey(UI.Tension))
			{
				(uiContents[UI.Tension] as UITension).EnableVibration(true);
			}
		}

		public void EndMain()
		{
			if (uiContents.ContainsKey(UI.Tension))
			{
				(uiContents[UI.Tension] as UITension).EnableVibration(false);
			}
		}

		public enum UI
		{
			TopMask,
			Main,
			Bg,
			Chain,
			CountDown,
			Time,
			Score,
			Tension,
			Point,
			Bomb,
			HitMark,
			MissionGauge,
			Bonus,
			Result,
		}

		public void EnableBomb(bool enable)
		{
			if (uiContents.ContainsKey(UI.Bomb))
			{
				(uiContents[UI.Bomb] as UIBomb).EnableButton(enable);
			}
		}

		public bool IsPlayBomb()
		{
			bool enable = false;
			if (uiContents.ContainsKey(UI.Bomb))
			{
				enable = (uiContents[UI.Bomb] as UIBomb).IsPlayBomb();
			}
			return enable;
		}

		public void ClearPlayBomb()
		{
			if (uiContents.ContainsKey(UI.Bomb))
			{
				(uiContents[UI.Bomb] as UIBomb).ClearPlayBomb();
			}
		}

		/// <summary>
		/// Base mesh ids; parts add offsets to them. For example the gauge meter uses Mission + 10
		/// = 310, and a floating number of type 2 uses Point + 200 = 1200 upward.
		/// </summary>
		public enum ImgID
		{
			BG = 0,
			CountDown = 50,
			Timer = 100,
			Tension = 200,
			Mission = 300,
			Chian = 350,
			Result = 500,
			Score = 600,
			Bonus = 60,
			Bomb = 410,
			HitMark = 3000,
			Point = 1000,
		}
		/// <summary>
		/// Priorities given to imgPacking.AddMesh next to the matching ImgID.
		/// </summary>
		public enum ImgPri
		{
			BG = 50,
			CountDown = 500,
			Timer = 100,
			Tension = 100,
			Mission = 300,
			Chain = 150,
			Result = 70,
			Score = 600,
			Bonus = 620,
			Bomb = 410,
			HitMark = 500,
			Point = 1000,
		}
	}

}
