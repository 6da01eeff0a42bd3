/*
 * Builds the table for commands aimed at named objects. Each name maps to one delegate that walks
 * the target list and runs the action for every object of the registered type. Registering a name
 * for several types chains the actions, so "pos" reaches every object while "text" reaches only
 * the string types. Actions get the object, parameters and player, and use FeScriptMainCommand's
 * helpers through the static import. Handlers return the player's current WaitStatus. The one
 * exception is "wait": it builds a single WaitStatus over all non-null targets, stores it on the
 * player and returns it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static DalraDor.Module.FeScript.FeScriptMainCommand;

namespace DalraDor.Module.FeScript
{
	/// <summary>
	/// 「オブジェクト名 コマンド 引数…」のコマンド（param[0] はコマンド名）。
	/// 指定されたオブジェクトのうち、コマンドを持つ型のものだけに実行する。
	/// 値を返すコマンドは FeScriptMainCommand と同じく代入先の変数を受ける。時間はフレーム数（60fps）。
	/// </summary>
	public class FeScriptObjectCommand : FeScriptCommandTable<FeScriptObjectCommand>
	{
		protected override void _Initialize()
		{
			// A fresh table is built on each initialization before any Add, because Add chains
			// onto entries already present.
			FeScriptCommands = new Dictionary<string, FeScriptCommandDelegate>();

			// 全オブジェクト共通
			Add<FeScriptObject>("pos", (x, p, f) =>
			{
				if (x is FeScriptObjectString str)
				{
					// STRING objects position their text themselves instead of through Status.
					str.SetPosition(new Vector2(p.GetInt(1), p.GetInt(2)));
					return;
				}
				// Only x and y change: "pos 10 20" on an object at z 5 gives (10,20,5).
				// ApplyStatus pushes the changed Status to the object.
				x.Status.Position = new Vector3(p.GetInt(1), p.GetInt(2), x.Status.Position.z);
				x.ApplyStatus();
			});
			Add<FeScriptObject>("base", (x, p, f) =>
			{
				// As with pos, the anchor's z is kept.
				x.Status.Anchor = new Vector3(p.GetInt(1), p.GetInt(2), x.Status.Anchor.z);
				x.ApplyStatus();
			});
			Add<FeScriptObject>("disp", (x, p, f) =>
			{
				if (x is FeScriptObjectLogString log)
				{
					// LOGSTRING objects handle display themselves instead of through Status.
					log.SetDisp(p.GetBool(1, true));
					return;
				}
				// With no argument the object is shown.
				x.Status.IsDisplay = p.GetBool(1, true);
				x.ApplyStatus();
			});
			Add<FeScriptObject>("color", (x, p, f) =>
			{
				// The integer is read as 0xAABBGGRR through GetColor.
				var color = GetColor(p, 1);
				// Cases are tested top to bottom; only types with no text-color method of their
				// own fall to Status.Color.
				switch (x)
				{
					case FeScriptObjectString str: str.SetColor(color); break;
					case FeScriptObjectNvString nv: nv.SetColor(color); break;
					case FeScriptObjectLogString log: log.SetColor(color); break;
					default: x.Status.Color = color; x.ApplyStatus(); break;
				}
			});
			Add<FeScriptObject>("blend", (x, p, f) =>
			{
				var color = x.Status.Color;
				// Only alpha is replaced and RGB is kept; the argument is cast straight to a byte.
				color.a = (byte)p.GetInt(1);
				x.Status.Color = color;
				x.ApplyStatus();
			});
			// The rest of the line is passed as one string: "motion a b" passes "a b".
			Add<FeScriptObject>("motion", (x, p, f) => x.SetMotionParam(p.Join(" ", 1, p.Length - 1)));
			Add<FeScriptObject>("clearmotion", (x, p, f) => x.ClearMotion());
			Add<FeScriptObject>("stopmotion", (x, p, f) => x.TerminateMotion());
			Add<FeScriptObject>("delay", (x, p, f) => x.SetMotionDelay(p.GetInt(1)));
			Add<FeScriptObject>("motframe", (x, p, f) => x.ResetMotionFrame(p.GetInt(1)));
			Add<FeScriptObject>("parent", (x, p, f) => x.SetParentObject(GetObject(f, p, 1)));
			Add<FeScriptObject>("delete", (x, p, f) => f.ObjectManager.DeleteObject(x));
			Add<FeScriptObject>("sleep", (x, p, f) => x.Sleep());
			Add<FeScriptObject>("resume", (x, p, f) => x.Resume());
			// 指定オブジェクトのモーション（サウンドは再生）の終了を待つ
			FeScriptCommands.Add("wait", (f, o, p) => f.WaitStatus = new WaitStatus(o.Where(x => x != null).ToList()));
			Add<FeScriptObject>("load", (x, p, f) =>
			{
				// Cases are tested top to bottom; the first type that matches loads, and types not
				// listed ignore load.
				switch (x)
				{
					case FeScriptObjectBgTable2 table: table.LoadImage(p.GetInt(1), p.GetInt(2)); break;
					case FeScriptObjectChTable3 table: table.LoadImage(Ints(p, 1)); break;
					case FeScriptObjectImage image: image.LoadImage(p.GetString(1)); break;
					case FeScriptObjectDifImage image: image.LoadImage(p.GetString(1)); break;
					// Animated images take no argument here.
					case FeScriptObjectAnmImage image: image.LoadImage(); break;
					case FeScriptObjectM2Plane plane: plane.Load(p.GetString(1)); break;
					case FeScriptObjectVideoPlane video: video.Load(p.GetString(1)); break;
					case FeScriptObjectSound sound: sound.Load(p.GetString(1)); break;
					case FeScriptObjectString str: str.Load(p.GetString(1)); break;
				}
			});

			// 画像
			Add<FeScriptObjectCImage>("plane", (x, p, f) => x.SetPlane(GetObject(f, p, 1)));
			Add<FeScriptObjectCImage>("pri", (x, p, f) =>
			{
				// The script priority is scaled by ten: "pri 3" gives 30, which is also used as
				// the rendering order.
				x.Priority = p.GetInt(1) * 10f;
				x.SetPriority();
				x.ApplyStatus();
				x.csGraphic?.SetRenderingOrder((int)x.Priority);
			});
			Add<FeScriptObjectCImage>("keypos", (x, p, f) => x.SetKeyPosition(p.GetBool(1, true), p.GetInt(2), p.GetInt(3), p.GetInt(4)));
			// Each channel defaults to 100 when omitted, and the fourth component is fixed at 100.
			Add<FeScriptObjectCImage>("tone", (x, p, f) => x.SetTone(new Color32((byte)p.GetInt(1, 100), (byte)p.GetInt(2, 100), (byte)p.GetInt(3, 100), 100)));
			Add<FeScriptObjectCImage>("ref", (x, p, f) => x.ReferenceImage(f.GetReferenceGraphic(p.GetInt(1))));
			Add<FeScriptObjectCImage>("unref", (x, p, f) => x.ReleaseReferenceImage());
			Add<FeScriptObjectCImage>("unload", (x, p, f) => x.ReleaseImage());
			Add<FeScriptObjectCImage>("getpos", (x, p, f) => OutXY(p, 1, x.GetPosition()));
			Add<FeScriptObjectCImage>("getsize", (x, p, f) => OutXY(p, 1, x.Size));
			Add<FeScriptObjectCImage>("clone", (x, p, f) =>
			{
				var src = GetObject(f, p, 1);
				switch (x)
				{
					// The source is passed as-is, so a source of another type arrives as null. The
					// DifImage and default cases clone only when the source type matches.
					case FeScriptObjectImage image: image.Clone(src as FeScriptObjectImage); break;
					case FeScriptObjectDifImage image: if (src is FeScriptObjectDifImage dif) image.Clone(dif); break;
					default: if (src is FeScriptObjectCImage cimage) x.Clone(cimage); break;
				}
			});
			Add<FeScriptObjectImage>("id", (x, p, f) => x.SetCurrentID(p.GetInt(1), p.GetBool(2, false)));
			// "id", "idtable", "getid" and "changeid" are registered for both Image and DifImage,
			// so each type runs its own method.
			Add<FeScriptObjectDifImage>("id", (x, p, f) => x.SetCurrentID(p.GetInt(1), p.GetBool(2, false)));
			Add<FeScriptObjectImage>("idtable", (x, p, f) => x.SetIDTable(p.GetInt(1), p.GetInt(2)));
			Add<FeScriptObjectDifImage>("idtable", (x, p, f) => x.SetIDTable(p.GetInt(1), p.GetInt(2)));
			Add<FeScriptObjectImage>("getid", (x, p, f) => Out(p, 1, x.GetCurrentID()));
			Add<FeScriptObjectDifImage>("getid", (x, p, f) => Out(p, 1, x.GetCurrentID()));
			Add<FeScriptObjectImage>("changeid", (x, p, f) => x.ChangeID(p.GetBool(1, false)));
			Add<FeScriptObjectDifImage>("changeid", (x, p, f) => x.ChangeID());
			Add<FeScriptObjectDifImage>("getattr", (x, p, f) =>
			{
				// x and y go to arguments 2 and 3, width and height to 4 and 5, and the color to
				// 6.
				x.GetAttribute(p.GetInt(1), out var rect, out var color);
				OutXY(p, 2, rect.position);
				OutXY(p, 4, rect.size);
				Out(p, 6, color);
			});
			Add<FeScriptObjectCPlane>("getpos", (x, p, f) => OutXY(p, 1, x.GetPosition()));
			Add<FeScriptObjectCPlane>("getsize", (x, p, f) => OutXY(p, 1, x.Size));
			Add<FeScriptObjectRenderPlane>("blur", (x, p, f) => x.SetBlurLevel(p.GetInt(1)));
			Add<FeScriptObjectBgTable2>("getmax", (x, p, f) => Out(p, 1, x.GetMax()));
			// The result is written to the third argument, after the two integers it is given.
			Add<FeScriptObjectBgTable2>("exist", (x, p, f) => Out(p, 3, x.IsExist(p.GetInt(1), p.GetInt(2))));
			Add<FeScriptObjectBgTable2>("tonetable", (x, p, f) => x.LoadToneTable(p.GetString(1)));
			Add<FeScriptObjectBgTable2>("gettone", (x, p, f) =>
			{
				// r, g and b go to arguments 1, 2 and 3.
				var tone = x.GetCurrentTone();
				Out(p, 1, tone.r);
				Out(p, 2, tone.g);
				Out(p, 3, tone.b);
			});
			// Arguments from index 2 form the key array, and the result goes to argument 1.
			Add<FeScriptObjectChTable3>("getmax", (x, p, f) => Out(p, 1, x.GetMax(Ints(p, 2))));
			Add<FeScriptObjectChTable3>("filename", (x, p, f) => Out(p, 1, x.GetFilename(Ints(p, 2))));
			Add<FeScriptObjectChTable3>("baseopt", (x, p, f) => x.SetBaseOpt(p.GetString(1)));

			// ボタン
			Add<FeScriptObjectButton>("enable", (x, p, f) => x.Enable(p.GetBool(1, true)));
			// "keyblock" on a button sets its own block and cell, which MoveKeyBlock in the button
			// manager later reads back.
			Add<FeScriptObjectButton>("keyblock", (x, p, f) => x.SetKeyBlock(p.GetInt(1), p.GetInt(2), p.GetInt(3)));
			// Arguments 1 to 4 form x, y, width and height.
			Add<FeScriptObjectButton>("area", (x, p, f) => x.SetActiveButtonArea(GetRect(p, 1)));
			Add<FeScriptObjectButton>("attachscroll", (x, p, f) => x.AttachScroll(GetObject(f, p, 1) as FeScriptObjectScroll2));
			// Scroll2 takes three range values and Slider takes two, under the same name.
			Add<FeScriptObjectScroll2>("range", (x, p, f) => x.SetRange(p.GetInt(1), p.GetInt(2), p.GetInt(3)));
			Add<FeScriptObjectSlider>("range", (x, p, f) => x.SetRange(p.GetInt(1), p.GetInt(2)));
			// Scroll2's second flag defaults to false; Slider takes only the position.
			Add<FeScriptObjectScroll2>("barpos", (x, p, f) => x.SetBarPosition(p.GetInt(1), p.GetBool(2, false)));
			Add<FeScriptObjectSlider>("barpos", (x, p, f) => x.SetBarPosition(p.GetInt(1)));
			Add<FeScriptObjectScroll2>("getbarpos", (x, p, f) => Out(p, 1, x.GetBarPosition()));
			Add<FeScriptObjectSlider>("getbarpos", (x, p, f) => Out(p, 1, x.GetBarPosition()));

			// 文字列（STRING / NVSTRING / LOGSTRING）
			Add<FeScriptObjectString>("text", (x, p, f) => x.SetText(p.GetString(1)));
			// NVSTRING's text goes to SetMessage, and "name" sets its speaker name.
			Add<FeScriptObjectNvString>("text", (x, p, f) => x.SetMessage(p.GetString(1)));
			Add<FeScriptObjectNvString>("name", (x, p, f) => x.SetName(p.GetString(1)));
			Add<FeScriptObjectString>("clear", (x, p, f) => x.Clear());
			Add<FeScriptObjectNvString>("clear", (x, p, f) => x.Clear());
			Add<FeScriptObjectString>("resetinput", (x, p, f) => x.ResetInpuit());
			Add<FeScriptObjectNvString>("resetinput", (x, p, f) => x.ResetInpuit());
			Add<FeScriptObjectString>("draw", (x, p, f) => x.Draw());
			Add<FeScriptObjectNvString>("draw", (x, p, f) => x.Draw());
			Add<FeScriptObjectString>("skip", (x, p, f) => x.SkipScroll());
			Add<FeScriptObjectNvString>("skip", (x, p, f) => x.SkipScroll());
			Add<FeScriptObjectString>("isdraw", (x, p, f) => Out(p, 1, x.IsDraw()));
			Add<FeScriptObjectNvString>("isdraw", (x, p, f) => Out(p, 1, x.IsDraw()));
			Add<FeScriptObjectString>("reset", (x, p, f) => x.Reset());
			Add<FeScriptObjectNvString>("reset", (x, p, f) => x.Reset());
			Add<FeScriptObjectLogString>("reset", (x, p, f) => x.Reset());
			Add<FeScriptObjectString>("area", (x, p, f) => x.SetTextArea(GetRect(p, 1)));
			Add<FeScriptObjectNvString>("area", (x, p, f) => x.SetTextArea(GetRect(p, 1)));
			Add<FeScriptObjectString>("margin", (x, p, f) => x.SetMargin(p.GetInt(1), p.GetInt(2), p.GetInt(3), p.GetInt(4)));
			Add<FeScriptObjectNvString>("margin", (x, p, f) => x.SetMargin(p.GetInt(1), p.GetInt(2), p.GetInt(3), p.GetInt(4)));
			Add<FeScriptObjectLogString>("margin", (x, p, f) => x.SetMargin(p.GetInt(1), p.GetInt(2), p.GetInt(3), p.GetInt(4)));
			// fontsize 標準 / fontsize 極小 小 標準 大 極大
			Add<FeScriptObjectString>("fontsize", (x, p, f) => { if (p.Length > 2) x.SetFontSize(p.GetInt(1), p.GetInt(2), p.GetInt(3), p.GetInt(4), p.GetInt(5)); else x.SetFontSize(p.GetInt(1)); });
			// With more than one argument, Length is above 2 and the five sizes are used;
			// "fontsize 20" has Length 2 and sets only the standard size.
			Add<FeScriptObjectNvString>("fontsize", (x, p, f) => { if (p.Length > 2) x.SetFontSize(p.GetInt(1), p.GetInt(2), p.GetInt(3), p.GetInt(4), p.GetInt(5)); else x.SetFontSize(p.GetInt(1)); });
			Add<FeScriptObjectLogString>("fontsize", (x, p, f) => { if (p.Length > 2) x.SetFontSize(p.GetInt(1), p.GetInt(2), p.GetInt(3), p.GetInt(4), p.GetInt(5)); else x.SetFontSize(p.GetInt(1)); });
			Add<FeScriptObjectString>("rubysize", (x, p, f) => x.SetRubySize(p.GetInt(1)));
			Add<FeScriptObjectNvString>("rubysize", (x, p, f) => x.SetRubySize(p.GetInt(1)));
			Add<FeScriptObjectLogString>("rubysize", (x, p, f) => x.SetRubySize(p.GetInt(1)));
			Add<FeScriptObjectString>("rubymargin", (x, p, f) => x.SetRubyMargin(p.GetInt(1)));
			Add<FeScriptObjectNvString>("rubymargin", (x, p, f) => x.SetRubyMargin(p.GetInt(1)));
			Add<FeScriptObjectLogString>("rubymargin", (x, p, f) => x.SetRubyMargin(p.GetInt(1)));
			Add<FeScriptObjectString>("ruby", (x, p, f) => x.EnableRubi(p.GetBool(1, true)));
			Add<FeScriptObjectNvString>("ruby", (x, p, f) => x.EnableRubi(p.GetBool(1, true)));
			Add<FeScriptObjectString>("feed", (x, p, f) => x.SetFeed(p.GetInt(1), p.GetInt(2)));
			Add<FeScriptObjectNvString>("feed", (x, p, f) => x.SetFeed(p.GetInt(1), p.GetInt(2)));
			Add<FeScriptObjectLogString>("feed", (x, p, f) => x.SetFeed(p.GetInt(1), p.GetInt(2)));
			Add<FeScriptObjectString>("indent", (x, p, f) => x.EnableIndent(p.GetBool(1, true)));
			Add<FeScriptObjectNvString>("indent", (x, p, f) => x.EnableIndent(p.GetBool(1, true)));
			Add<FeScriptObjectLogString>("indent", (x, p, f) => x.EnableIndent(p.GetBool(1, true)));
			Add<FeScriptObjectString>("lf", (x, p, f) => x.ManualLineFeed());
			// The NVSTRING "lf" calls a different method from the STRING one, and "nextline"
			// exists only for NVSTRING.
			Add<FeScriptObjectNvString>("lf", (x, p, f) => x.LineFeed());
			Add<FeScriptObjectNvString>("nextline", (x, p, f) => x.NextLine());
			Add<FeScriptObjectString>("endpos", (x, p, f) => OutXY(p, 1, (Vector2)x.GetEndPosition()));
			Add<FeScriptObjectNvString>("endpos", (x, p, f) => OutXY(p, 1, (Vector2)x.GetEndPosition()));
			Add<FeScriptObjectString>("getpos", (x, p, f) => OutXY(p, 1, x.GetPosition()));
			Add<FeScriptObjectNvString>("getpos", (x, p, f) => OutXY(p, 1, x.GetPosition()));
			Add<FeScriptObjectString>("pri", (x, p, f) => x.SetPriority(p.GetInt(1)));
			Add<FeScriptObjectNvString>("pri", (x, p, f) => x.SetPriority(p.GetInt(1)));
			Add<FeScriptObjectString>("font", (x, p, f) => x.SetFont(p.GetString(1)));
			Add<FeScriptObjectNvString>("font", (x, p, f) => x.SetFont(p.GetString(1)));
			Add<FeScriptObjectLogString>("font", (x, p, f) => x.SetFont(p.GetString(1)));
			Add<FeScriptObjectString>("outline", (x, p, f) => x.SetOutlineColor(GetColor(p, 1)));
			Add<FeScriptObjectNvString>("outline", (x, p, f) => x.SetOutlineColor(GetColor(p, 1)));
			Add<FeScriptObjectLogString>("outline", (x, p, f) => x.SetOutlineColor(GetColor(p, 1)));
			Add<FeScriptObjectString>("shadow", (x, p, f) => x.SetShadow(p.GetBool(1, false), p.GetBool(2, false)));
			Add<FeScriptObjectNvString>("shadow", (x, p, f) => x.SetShadow(p.GetBool(1, false), p.GetBool(2, false)));
			Add<FeScriptObjectLogString>("shadow", (x, p, f) => x.SetShadow(p.GetBool(1, false), p.GetBool(2, false)));
			// The line count goes to argument 1.
			Add<FeScriptObjectString>("lines", (x, p, f) => Out(p, 1, x.GetLineCount()));
			Add<FeScriptObjectString>("shift", (x, p, f) => x.SetShift(p.GetInt(1)));
			// Only the first character of the argument is used for both addprof and delprof.
			Add<FeScriptObjectString>("addprof", (x, p, f) => x.AddProf(p.GetString(1)[0]));
			Add<FeScriptObjectString>("delprof", (x, p, f) => x.DeleteProf(p.GetString(1)[0]));
			Add<FeScriptObjectString>("speed", (x, p, f) => x.scrollSpeed = p.GetInt(1));
			Add<FeScriptObjectNvString>("speed", (x, p, f) => x.scrollSpeed = p.GetInt(1));
			Add<FeScriptObjectLogString>("getmax", (x, p, f) => Out(p, 1, x.GetMax()));
			// LOGSTRING scrolls by absolute position, relative move and page move; "getscrollpos"
			// reads the position back.
			Add<FeScriptObjectLogString>("scrollpos", (x, p, f) => x.SetPos(p.GetInt(1)));
			Add<FeScriptObjectLogString>("getscrollpos", (x, p, f) => Out(p, 1, x.GetPos()));
			Add<FeScriptObjectLogString>("move", (x, p, f) => x.Move(p.GetInt(1)));
			Add<FeScriptObjectLogString>("movepage", (x, p, f) => x.MovePage(p.GetInt(1)));
			// Argument 1 selects the line and argument 2 is its 0xAABBGGRR color.
			Add<FeScriptObjectLogString>("linecolor", (x, p, f) => x.SetColor(p.GetInt(1), GetColor(p, 2)));
			Add<FeScriptObjectLogString>("blockinfo", (x, p, f) =>
			{
				// Block, min, max and pcm go to arguments 2 to 5 in that order.
				x.GetBlockInfo(p.GetInt(1), out int block, out int min, out int max, out int pcm);
				Out(p, 2, block);
				Out(p, 3, min);
				Out(p, 4, max);
				Out(p, 5, pcm);
			});

			// サウンド・動画
			Add<FeScriptObjectSound>("play", (x, p, f) => x.Play());
			// Video play defaults to 1 when the argument is omitted.
			Add<FeScriptObjectVideoPlane>("play", (x, p, f) => x.Play(p.GetInt(1, 1)));
			Add<FeScriptObjectSound>("stop", (x, p, f) => x.Stop());
			Add<FeScriptObjectVideoPlane>("stop", (x, p, f) => x.Stop());
			Add<FeScriptObjectVideoPlane>("isprepared", (x, p, f) => Out(p, 1, x.IsPrepared()));
			Add<FeScriptObjectVideoPlane>("isplaying", (x, p, f) => Out(p, 1, x.IsPlaying()));
			Add<FeScriptObjectSound>("pause", (x, p, f) => x.Pause());
			Add<FeScriptObjectSound>("loop", (x, p, f) => x.Loop(p.GetBool(1, true)));
			Add<FeScriptObjectSound>("endstop", (x, p, f) => x.SetEndStop(p.GetBool(1, true)));
			Add<FeScriptObjectSound>("voice", (x, p, f) => x.IsVoice = p.GetBool(1, true));
			// Seconds are turned into frames and truncated: 2.5 s becomes 150.
			Add<FeScriptObjectSound>("totaltime", (x, p, f) => Out(p, 1, (int)(x.GetTotalTime() * 60f)));
			Add<FeScriptObjectSound>("playedtime", (x, p, f) => Out(p, 1, (int)(x.GetPlayedTime() * 60f)));
			// Frames are turned into seconds: 90 becomes 1.5 s.
			Add<FeScriptObjectSound>("settime", (x, p, f) => x.SetTime(p.GetInt(1) / 60f));
			Add<FeScriptObjectSndTable>("table", (x, p, f) => x.SetTable(p.GetInt(1), p.GetString(2), p.GetBool(3, true)));
			Add<FeScriptObjectSndTable>("gettable", (x, p, f) =>
			{
				x.GetTable(p.GetInt(1), out string file);
				// A null file name is written as an empty string so the variable is still
				// assigned.
				Out(p, 2, file ?? "");
			});
			Add<FeScriptObjectSndTable>("shuffle", (x, p, f) => x.Shuffle(p.GetInt(1)));
			Add<FeScriptObjectSndTable>("resetshuffle", (x, p, f) => x.ResetShuffle());
			Add<FeScriptObjectSndTable>("repeat", (x, p, f) => x.SetRepeat(p.GetBool(1, true)));
			Add<FeScriptObjectSndTable>("getrepeat", (x, p, f) => Out(p, 1, x.GetRepeat()));
			Add<FeScriptObjectSndTable>("index", (x, p, f) => x.SetPlayIndex(p.GetInt(1)));
			Add<FeScriptObjectSndTable>("getindex", (x, p, f) => Out(p, 1, x.GetPlayIndex()));
			Add<FeScriptObjectSndTable>("no", (x, p, f) => x.SetPlayNo(p.GetInt(1)));
			Add<FeScriptObjectSndTable>("getno", (x, p, f) => Out(p, 1, x.GetPlayNo()));
			Add<FeScriptObjectSndTable>("next", (x, p, f) => x.NextPlayIndex());
			Add<FeScriptObjectSndTable>("prev", (x, p, f) => x.ReversePlayIndex());

			// 画面効果（RDRAW / RWIPE）
			Add<FeScriptObjectRDraw>("start", (x, p, f) => x.Start(p.GetInt(1)));
			// RWIPE's start takes an extra string after the frame count; RDRAW takes only the
			// count.
			Add<FeScriptObjectRWipe>("start", (x, p, f) => x.Start(p.GetInt(1), p.GetString(2)));
			Add<FeScriptObjectRDraw>("setframe", (x, p, f) => x.SetFrame(p.GetInt(1)));
			Add<FeScriptObjectRWipe>("setframe", (x, p, f) => x.SetFrame(p.GetInt(1)));

			// リスト
			Add<FeScriptObjectList>("start", (x, p, f) => x.Start(p.GetInt(1), p.GetString(2)));
			// The list attaches the object named by argument 1, or null if no object matches.
			Add<FeScriptObjectList>("attach", (x, p, f) => x.Attach(GetObject(f, p, 1)));
			Add<FeScriptObjectList>("viewsel", (x, p, f) => x.ViewSel(p.GetInt(1), p.GetBool(2, true)));
			Add<FeScriptObjectList>("viewpos", (x, p, f) => x.ViewPos(p.GetInt(1), p.GetInt(2), p.GetBool(3, true)));
			Add<FeScriptObjectList>("viewstep", (x, p, f) => x.ViewStep(p.GetInt(1)));
			// The area is written as x to argument 1 and y to argument 2.
			Add<FeScriptObjectList>("getarea", (x, p, f) => OutXY(p, 1, (Vector2)x.GetAllArea()));
			// Argument 1 selects the item, and its position goes to arguments 2 and 3.
			Add<FeScriptObjectList>("itempos", (x, p, f) => OutXY(p, 2, x.GetPosition(p.GetInt(1))));
			Add<FeScriptObjectList>("clearkeyblock", (x, p, f) => x.ClearKeyBlock());
			// It takes four integers, which are passed straight to AttachKeyBlock.
			Add<FeScriptObjectList>("keyblock", (x, p, f) => x.AttachKeyBlock(p.GetInt(1), p.GetInt(2), p.GetInt(3), p.GetInt(4)));
			Add<FeScriptObjectList>("reset", (x, p, f) => x.Reset());

			// TIPS：get ID 文字列変数…（取れた数だけ代入する）
			Add<FeScriptObjectTips>("get", (x, p, f) =>
			{
				var node = new List<string>();
				// It writes as many strings as are returned: three strings go to arguments 2, 3
				// and 4, and later arguments stay untouched.
				x.Get(p.GetInt(1), node);
				for (int i = 0; i < node.Count; i++) Out(p, 2 + i, node[i]);
			});

			// パネル
			Add<FeScriptObjectPanel>("dispid", (x, p, f) => x.SetDispID(p.GetInt(1), p.GetBool(2, true)));
			Add<FeScriptObjectPanel>("normal", (x, p, f) => x.SetProp_Normal(p.GetInt(1)));
			// Argument 2 is a reference-graphic number resolved through the player, not an object
			// name.
			Add<FeScriptObjectPanel>("image", (x, p, f) => x.SetProp_Image(p.GetInt(1), f.GetReferenceGraphic(p.GetInt(2)), p.GetBool(3, false)));
			Add<FeScriptObjectPanel>("imagescale", (x, p, f) => x.SetProp_ImageScale(p.GetInt(1), GetObject(f, p, 2) as FeScriptObjectImage, p.GetBool(3, false)));
			Add<FeScriptObjectPanel>("imageobj", (x, p, f) =>
			{
				// The object argument is split into its base name and index, which the panel
				// stores, instead of resolving to an object now.
				f.ObjectManager.GetObjectName(p.GetString(2), out string name, out int dim);
				x.SetProp_ImageObj(p.GetInt(1), name, dim);
			});
			// string ID 文字列 サイズ 色 影 最大長 行数 行間 表情
			Add<FeScriptObjectPanel>("string", (x, p, f) => x.SetProp_String(p.GetInt(1), p.GetString(2), p.GetInt(3), GetColor(p, 4), GetColor(p, 5), p.GetInt(6), p.GetInt(7), p.GetInt(8), p.GetString(9) ?? ""));
			// The color comes from argument 4 and the last flag defaults to false.
			Add<FeScriptObjectPanel>("number_s", (x, p, f) => x.SetProp_Number_S(p.GetInt(1), p.GetInt(2), p.GetInt(3), GetColor(p, 4), p.GetInt(5), p.GetBool(6, false)));
			Add<FeScriptObjectPanel>("number_o", (x, p, f) =>
			{
				f.ObjectManager.GetObjectName(p.GetString(3), out string name, out int dim);
				// Argument 3 names the object and is split into base name and index, as for
				// imageobj.
				x.SetProp_Number_O(p.GetInt(1), p.GetInt(2), name, dim, p.GetInt(4), p.GetBool(5, false));
			});
			// A non-image object in argument 3 arrives as null.
			Add<FeScriptObjectPanel>("number_i", (x, p, f) => x.SetProp_Number_I(p.GetInt(1), p.GetInt(2), GetObject(f, p, 3) as FeScriptObjectImage, p.GetInt(4), p.GetBool(5, false)));
			Add<FeScriptObjectPanel>("number", (x, p, f) => x.SetPropNumber(p.GetInt(1), p.GetInt(2)));
			Add<FeScriptObjectPanel>("font", (x, p, f) => x.SetFont(p.GetInt(1), p.GetString(2)));
			// prop ID パネル種類 表示タイプ（FLAG.変数.桁 / DATE_Y.桁 … / 数値） 種類ごとの値…
			Add<FeScriptObjectSavePanel>("prop", (x, p, f) =>
			{
				var prop = new FeScriptObjectSavePanel.SavePanelProp();
				// Every field starts from Initialize, so types that read no extra arguments keep
				// those values.
				prop.Initialize();
				// An unknown type name sets prop.type to the enum's default value.
				System.Enum.TryParse(p.GetString(2), out prop.type);
				// A missing display-type argument is passed as an empty string.
				FeScriptObjectSavePanel.GetPTypeParam(p.GetString(3) ?? "", ref prop);
				// Arguments from index 4 mean different things by panel type; types not listed
				// read nothing more.
				switch (prop.type)
				{
					case FeScriptObjectPanel.PanelType.STRING:
					case FeScriptObjectPanel.PanelType.NUMBER_S:
						prop.ssize = p.GetInt(4);
						prop.scolor = GetColor(p, 5);
						prop.shadow = GetColor(p, 6);
						prop.slen = p.GetInt(7);
						prop.line = p.GetInt(8);
						prop.line_h = p.GetInt(9);
						prop.face = p.GetString(10) ?? "";
						break;
					case FeScriptObjectPanel.PanelType.NUMBER_O:
						// The object argument is split into name and index straight into the prop
						// fields.
						f.ObjectManager.GetObjectName(p.GetString(4) ?? "", out prop.obj, out prop.dim);
						prop.direct = p.GetBool(5, false);
						break;
					case FeScriptObjectPanel.PanelType.NUMBER_I:
						prop.img = GetObject(f, p, 4) as FeScriptObjectImage;
						prop.direct = p.GetBool(5, false);
						break;
					case FeScriptObjectPanel.PanelType.IMAGE:
					case FeScriptObjectPanel.PanelType.IMAGE_SCALE:
						prop.dx = p.GetInt(4);
						prop.dy = p.GetInt(5);
						break;
				}
				// Argument 1 is the panel ID; the prop is stored only after all fields are filled.
				x.SetProp(p.GetInt(1), prop);
			});
			// Three integers go in and the result is written to argument 4.
			Add<FeScriptObjectSavePanel>("savedata", (x, p, f) => Out(p, 4, x.SetSaveData(p.GetInt(1), p.GetInt(2), p.GetInt(3))));
			Add<FeScriptObjectSavePanel>("forceupdate", (x, p, f) => x.ForceUpdate());
			Add<FeScriptObjectSavePanel>("drawpanel", (x, p, f) => x.DrawPanel(p.GetBool(1, false)));
			Add<FeScriptObjectSavePanel>("getflag", (x, p, f) => Out(p, 2, x.GetFlag(p.GetInt(1))));
			Add<FeScriptObjectSavePanel>("getvoice", (x, p, f) => Out(p, 2, x.GetVoice(p.GetInt(1))));
		}

		/// <summary>
		/// name のコマンドに、型 T のオブジェクトへの処理を加える。同じ名前で別の型の処理があればどちらも実行する。
		/// </summary>
		void Add<T>(string name, System.Action<T, CommandParam, FeScriptPlayer> action) where T : FeScriptObject
		{
			// Objects of other types in the target list are skipped, so mixed lists are allowed.
			FeScriptCommandDelegate command = (f, o, p) =>
			{
				foreach (var obj in o)
				{
					if (obj is T target) action(target, p, f);
				}
				// It returns the player's current status, which an action may already have
				// changed.
				return f.WaitStatus;
			};
			// Chaining runs handlers in registration order: "reset" calls the STRING action, then
			// NVSTRING, then LOGSTRING, each filtering by its own type.
			if (FeScriptCommands.TryGetValue(name, out var before))
			{
				FeScriptCommands[name] = (f, o, p) =>
				{
					// The earlier handler's result is discarded; the last registered handler
					// supplies the returned status.
					before(f, o, p);
					return command(f, o, p);
				};
			}
			else
			{
				FeScriptCommands.Add(name, command);
			}
		}

		static Rect GetRect(CommandParam p, int no)
		{
			// Four consecutive arguments from no, read as x, y, width and height.
			return new Rect(p.GetInt(no), p.GetInt(no + 1), p.GetInt(no + 2), p.GetInt(no + 3));
		}
	}
}
