/*
 * Builds motion objects from a parameter list whose first entry names the motion, using three
 * name-to-constructor tables: graphic, plane and sound. Initialize must run first. It fills one
 * shared visual table and copies it into the graphic and plane tables, which differ only in what
 * "pri" builds. The sound table is built separately. Until then the tables are null, so any lookup
 * fails. The three public creators all pass through Create, which looks up the name and hands the
 * remaining entries to the constructor.
 */
using System;
using System.Collections.Generic;
using DalraDor.Status;

namespace DalraDor.Motion
{
	/// <summary>
	/// Builds a motion from its name, the first entry of the parameters; the motion receives the
	/// rest. An unknown name or an empty parameter list gives null.
	/// </summary>
	public class MotionTable : SingletonClass<MotionTable>
	{
		/// <summary>
		/// Name-to-constructor table for image motions; it is assigned only in Initialize, so it
		/// stays null until that runs.
		/// </summary>
		private Dictionary<string, Func<CommonVisualStatusSet, string[], CsMotion>> graphicMotions;
		/// <summary>
		/// Holds the same names as the graphic table, except that "pri" builds the plane's own
		/// priority motion.
		/// </summary>
		private Dictionary<string, Func<CommonVisualStatusSet, string[], CsMotion>> planeMotions;
		/// <summary>
		/// Sound motions take a SoundStatusSet, so they need a table of their own; "vol" and
		/// "blend" both build SoundMotion_blend.
		/// </summary>
		private Dictionary<string, Func<SoundStatusSet, string[], CsMotion>> soundMotions;

		// モーションのリストを作成する
		public void Initialize()
		{
			// The a-motions are numbered by their curve: 1 fast to slow, 2 slow to fast, 3 slow at
			// both ends; the p forms stop where they are cut off instead of jumping to the end.
			var visual = new Dictionary<string, Func<CommonVisualStatusSet, string[], CsMotion>>
			{
				{ "base", (s, p) => new Motion_base(s, p) },
				{ "blend", (s, p) => new Motion_blend(s, p) },
				{ "color", (s, p) => new Motion_color(s, p) },
				{ "disp", (s, p) => new Motion_disp(s, p) },
				{ "imgpri", (s, p) => new Motion_imgpri(s, p) },
				{ "pos", (s, p) => new Motion_pos(s, p) },
				{ "rot", (s, p) => new Motion_rot(s, p) },
				{ "scale", (s, p) => new Motion_scale(s, p) },
				{ "shift", (s, p) => new Motion_shift(s, p) },
				{ "fade", (s, p) => new Motion_fade(s, p) },
				{ "fade2", (s, p) => new Motion_fade2(s, p) },
				{ "cfade", (s, p) => new Motion_cfade(s, p) },
				{ "move", (s, p) => new Motion_move(s, p) },
				{ "mbase", (s, p) => new Motion_mbase(s, p) },
				{ "mrot", (s, p) => new Motion_mrot(s, p) },
				{ "mscale", (s, p) => new Motion_mscale(s, p) },
				{ "pend", (s, p) => new Motion_pend(s, p) },
				{ "quake", (s, p) => new Motion_quake(s, p) },
				{ "shake", (s, p) => new Motion_shake(s, p) },
				{ "spline", (s, p) => new Motion_spline(s, p) },
				{ "spline_r", (s, p) => new Motion_spline_r(s, p) },
				{ "spline_s", (s, p) => new Motion_spline_s(s, p) },
				{ "arc", (s, p) => new Motion_arc(s, p) },
				{ "archt", (s, p) => new Motion_archt(s, p) },
				{ "amove1", (s, p) => new Motion_amovefs(s, p) },
				{ "amove2", (s, p) => new Motion_amovesf(s, p) },
				{ "amove3", (s, p) => new Motion_amovess(s, p) },
				{ "amove1p", (s, p) => new Motion_amovefsp(s, p) },
				{ "amove2p", (s, p) => new Motion_amovesfp(s, p) },
				{ "amove3p", (s, p) => new Motion_amovessp(s, p) },
				{ "ascale1", (s, p) => new Motion_ascalefs(s, p) },
				{ "ascale2", (s, p) => new Motion_ascalesf(s, p) },
				{ "ascale3", (s, p) => new Motion_ascaless(s, p) },
				{ "ascale1p", (s, p) => new Motion_ascalefsp(s, p) },
				{ "ascale2p", (s, p) => new Motion_ascalesfp(s, p) },
				{ "ascale3p", (s, p) => new Motion_ascalessp(s, p) },
				{ "arot1", (s, p) => new Motion_arotfs(s, p) },
				{ "arot2", (s, p) => new Motion_arotsf(s, p) },
				{ "arot3", (s, p) => new Motion_arotss(s, p) },
				{ "mcarc", (s, p) => new Motion_mcarc(s, p) },
				{ "mccfade", (s, p) => new Motion_mccfade(s, p) },
				{ "mcdisp", (s, p) => new Motion_mcdisp(s, p) },
				{ "mcfade", (s, p) => new Motion_mcfade(s, p) },
				{ "mcmove", (s, p) => new Motion_mcmove(s, p) },
				{ "mcmovest", (s, p) => new Motion_mcmovest(s, p) },
				{ "mcpend", (s, p) => new Motion_mcpend(s, p) },
				{ "mcquake", (s, p) => new Motion_mcquake(s, p) },
				{ "mcrot", (s, p) => new Motion_mcrot(s, p) },
				{ "mcscalecos", (s, p) => new Motion_mcscalecos(s, p) },
				{ "mcscalesin", (s, p) => new Motion_mcscalesin(s, p) },
				{ "mcshake", (s, p) => new Motion_mcshake(s, p) },
				{ "mcspline", (s, p) => new Motion_mcspline(s, p) },
				{ "mcspline_r", (s, p) => new Motion_mcspline_r(s, p) },
				{ "mcspline_s", (s, p) => new Motion_mcspline_s(s, p) },
				{ "m2amove1", (s, p) => new Motion_m2amovefs(s, p) },
				{ "m2amove2", (s, p) => new Motion_m2amovesf(s, p) },
				{ "m2amove3", (s, p) => new Motion_m2amovess(s, p) },
				{ "m2amove1p", (s, p) => new Motion_m2amovefsp(s, p) },
				{ "m2amove2p", (s, p) => new Motion_m2amovesfp(s, p) },
				{ "m2amove3p", (s, p) => new Motion_m2amovessp(s, p) },
				{ "m2ascale1", (s, p) => new Motion_m2ascalefs(s, p) },
				{ "m2ascale2", (s, p) => new Motion_m2ascalesf(s, p) },
				{ "m2ascale3", (s, p) => new Motion_m2ascaless(s, p) },
				{ "m2ascale1p", (s, p) => new Motion_m2ascalefsp(s, p) },
				{ "m2ascale2p", (s, p) => new Motion_m2ascalesfp(s, p) },
				{ "m2ascale3p", (s, p) => new Motion_m2ascalessp(s, p) },
				{ "m2arot1", (s, p) => new Motion_m2arotfs(s, p) },
				{ "m2arot2", (s, p) => new Motion_m2arotsf(s, p) },
				{ "m2arot3", (s, p) => new Motion_m2arotss(s, p) },
				{ "m2arc", (s, p) => new Motion_m2arc(s, p) },
				{ "m2base", (s, p) => new Motion_m2base(s, p) },
				{ "m2cfade", (s, p) => new Motion_m2cfade(s, p) },
				{ "m2fade", (s, p) => new Motion_m2fade(s, p) },
				{ "m2fade2", (s, p) => new Motion_m2fade2(s, p) },
				{ "m2move", (s, p) => new Motion_m2move(s, p) },
				{ "m2pend", (s, p) => new Motion_m2pend(s, p) },
				{ "m2quake", (s, p) => new Motion_m2quake(s, p) },
				{ "m2rot", (s, p) => new Motion_m2rot(s, p) },
				{ "m2scale", (s, p) => new Motion_m2scale(s, p) },
				{ "m2shake", (s, p) => new Motion_m2shake(s, p) },
				{ "m2spline", (s, p) => new Motion_m2spline(s, p) },
				{ "m2spline_r", (s, p) => new Motion_m2spline_r(s, p) },
				{ "m2spline_s", (s, p) => new Motion_m2spline_s(s, p) },
			};

			// "pri" differs: an image orders by 500 - anchor z, a plane takes priorities on the
			// 65000 scale.
			graphicMotions = new Dictionary<string, Func<CommonVisualStatusSet, string[], CsMotion>>(visual) { ["pri"] = (s, p) => new Motion_imgpri(s, p) };
			// Each table copies the shared visual dictionary into a new dictionary of its own. The
			// "pri" entry added by the initializer therefore stays in that one table and never
			// reaches the other table or the shared one. Because the shared table has no "pri"
			// key, the initializer adds the entry rather than replacing one.
			planeMotions = new Dictionary<string, Func<CommonVisualStatusSet, string[], CsMotion>>(visual) { ["pri"] = (s, p) => new Motion_pri(s, p) };

			soundMotions = new Dictionary<string, Func<SoundStatusSet, string[], CsMotion>>
			{
				{ "vol", (s, p) => new SoundMotion_blend(s, p) },
				{ "blend", (s, p) => new SoundMotion_blend(s, p) },
				{ "fade", (s, p) => new SoundMotion_fade(s, p) },
				{ "end", (s, p) => new SoundMotion_end(s, p) },
			};
		}

		/// <summary>
		/// In this table "pri" and "imgpri" both build Motion_imgpri.
		/// </summary>
		public CsMotion CreateGraphicMotion(CommonVisualStatusSet status, string[] param)
		{
			return Create(graphicMotions, status, param);
		}

		/// <summary>
		/// Uses the plane table, where "pri" builds Motion_pri.
		/// </summary>
		public CsMotion CreatePlaneMotion(CommonVisualStatusSet status, string[] param)
		{
			return Create(planeMotions, status, param);
		}

		/// <summary>
		/// Only the four sound names resolve; any other name gives null.
		/// </summary>
		public CsMotion CreateSoundMotion(SoundStatusSet status, string[] param)
		{
			return Create(soundMotions, status, param);
		}

		/// <summary>
		/// Shared by all three creators; T is the status type the table's constructors accept.
		/// </summary>
		private static CsMotion Create<T>(Dictionary<string, Func<T, string[], CsMotion>> table, T status, string[] param)
		{
			// An empty list or an unregistered name returns null instead of throwing, so callers
			// must check the result. Names match case-sensitively under the dictionary's default
			// comparer. A null param array throws on Length.
			if (param.Length == 0 || !table.TryGetValue(param[0], out var create)) return null;

			// The range copies every entry after the name into a new array. For example, {"fade",
			// "30", "0"} hands {"30", "0"} to Motion_fade, and a list holding only the name hands
			// over an empty array.
			return create(status, param[1..]);
		}
	}
}
