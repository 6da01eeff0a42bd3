/*
 * Holds the current step of a ModuleDalraDor2 sub-process as a StatusType value. Set overwrites
 * it, Copy takes another instance's value, and CheckStatus tests it against a list. StatusType is
 * laid out in category groups, each ending with a _Max member. Every value is implicit and
 * sequential from None = 0, so a member's position fixes its number.
 */
using DalraDor;
using DalraDor.Module;

namespace DalraDor.Module.DalraDor2
{
	public class LocalMode
	{
		/// <summary>
		/// The owner and IsMain are fixed at construction; no member of this class reassigns them.
		/// </summary>
		private ModuleDalraDor2 cs2;
		private bool IsMain;

		public StatusType Status { get; private set; }

		public LocalMode(ModuleDalraDor2 owner, bool isMain)
		{
			cs2 = owner;
			IsMain = isMain;
			// A new instance starts in None, the zero value, until Set or Copy changes it.
			Status = StatusType.None;
		}

		/// <summary>
		/// No transition rules are enforced; any value is accepted, including one from another
		/// group.
		/// </summary>
		public void Set(StatusType type)
		{
			Status = type;
		}

		/// <summary>
		/// Only Status is copied; this instance keeps its own owner and IsMain.
		/// </summary>
		public void Copy(LocalMode source)
		{
			Set(source.Status);
		}

		/// <summary>
		/// Returns true on the first match. An empty list gives false, and an explicitly null array
		/// makes the foreach throw.
		/// </summary>
		public bool CheckStatus(params StatusType[] statusList)
		{
			// With Status = Jump_Fade1, CheckStatus(Jump_Fade1, Jump_Fade2) is true and
			// CheckStatus(Jump_End) is false.
			foreach (StatusType c in statusList)
			{
				if (c == Status)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>カテゴリの種類</summary>
		public enum StatusType
		{
			/// <summary>何もしない</summary>
			None = 0,

			#region 通常
			/// <summary>init</summary>
			Normal_Init,
			/// <summary>init2</summary>
			Normal_Init2,
			/// <summary>キャッシュ作成</summary>
			Normal_Cache,
			/// <summary>初回の読み込み</summary>
			Normal_FirstRead,
			/// <summary>読み込み</summary>
			Normal_Read,
			/// <summary>実行開始</summary>
			Normal_StartExecute,
			/// <summary>
			/// With None = 0, the Normal group runs from Normal_Init = 1 through Normal_WaitCache =
			/// 7, so Normal_Max = 8.
			/// </summary>
			Normal_WaitCache,

			Normal_Max
			#endregion

			#region ジャンプ
			,
			/// <summary>ジャンプInit</summary>
			Jump_Init,
			/// <summary>
			/// Jump_Init follows Normal_Max as 9, so this member is 10, and the group ends with
			/// Jump_Max = 21.
			/// </summary>
			Jump_Initfade,
			Jump_Skip1,
			Jump_Skip2,
			Jump_Skip3,
			Jump_Skip4,
			Jump_Fade1,
			Jump_Fade2,
			Jump_Fade3,
			Jump_End,
			Jump_End2,
			Jump_End3,
			/// <summary>
			/// The comma opening the next region terminates this member; each _Max is written
			/// without a comma of its own.
			/// </summary>
			Jump_Max
			#endregion

			#region 選択肢
			,
			/// <summary>
			/// Select_Init is 22; inserting a member in any earlier group shifts this and every
			/// later number by one.
			/// </summary>
			Select_Init,
			Select_Init2,
			Select_Init3,
			Select_Init4,
			Select_Init5,
			Select_Init6,
			Select_Wait,
			Select_End,
			select_Redraw,
			Select_Lock,
			Select_Max
			#endregion

			#region 履歴表示
			,
			/// <summary>
			/// History_Init follows Select_Max = 32, so it is 33.
			/// </summary>
			History_Init,
			History_Init2,
			History_Init3,
			History_Wait,
			History_End,
			History_End2,
			History_End3,
			History_LogReturn,		// ログに戻る
			History_LogReturn2,
			History_LogReturn3,
			Histoty_Max
			#endregion

			#region ロード
			,
			Load_Init,
			Load_FadeOut,
			Load_Load,
			Load_FadeIn,
			Load_End,
			Load_End2,
			Load_End2B,
			Load_End3,

			/// <summary>
			/// The blank line does not restart numbering; the Bsel members continue directly after
			/// Load_End3.
			/// </summary>
			Load_BselInit,
			Load_BselFadeOut,
			Load_BselLoad,
			Load_Max
			#endregion

			#region eyeCatch
			,
			/// <summary>アイキャッチの開始</summary>
			EyeCatch_Init,
			/// <summary>アイキャッチの待ち</summary>
			EyeCatch_Wait,
			/// <summary>アイキャッチの終了</summary>
			EyeCatch_End,
			EyeCatch_Max
			#endregion

			#region セーブロード
			,
			SaveLoad_Save,
			SaveLoad_Save2,
			SaveLoad_Load,
			SaveLoad_Load2,
			SaveLoad_FadeOut,
			SaveLoad_FadeOutWait,
			SaveLoad_FadeOutWait2,
			SaveLoad_Wait,
			SaveLoad_FadeIn,
			SaveLoad_FadeInWait,
			SaveLoad_End,
			SaveLoad_Max
			#endregion

			#region ムービー
			,
			Movie_Init,
			Movie_InitWait,
			Movie_InitWaitEnd,
			Movie_Init2,
			Movie_Wait0A,
			Movie_Wait0B,
			Movie_Wait0C,
			Movie_Wait,
			Movie_End,
			Movie_Max
			#endregion

			#region ポイント選択肢
			,
			// ポイント選択肢
			PointSelect_Init,
			PointSelect_Wait,
			PointSelect_Redraw,
			PointSelect_End,
			PointSelect_Max
			#endregion

			#region クイックセーブ
			,
			// クイックセーブ
			QuickSave_Init,
			QuickSave_Save,
			QuickSave_End,
			QuickSave_InitA,
			QuickSave_SaveA,
			QuickSave_EndA,
			QuickSave_Max
			#endregion

			#region スタッフロール
			,
			// スタッフロール
			StaffRoll_Init,
			StaffRoll_Fade1,
			StaffRoll_Fade2,
			StaffRoll_Wait,
			StaffRoll_End,
			StaffRoll_Max
			#endregion

			#region マップ選択肢
			,
			// マップ選択肢
			MapSelect_Init,
			MapSelect_Wait,
			MapSelect_Redraw,
			MapSelect_End,
			MapSelect_Max
			#endregion

			#region 文の完了による選択肢
			,
			// 文の完了による選択肢
			NewSelectMessage_Init,
			NewSelectMessage_Wait,
			NewSelectMessage_End,
			NewSelectMessage_Max
			#endregion

			#region FES
			,
			// FES
			Fes_Init,
			Fes_InitSelect,
			Fes_Wait,
			Fes_End,

			Fes_Save,
			Fes_Load,
			Fes_QuickLoad,
			Fes_QuickSave,
			Fes_SelectWait,
			Fes_Config,
			Fes_ConfigWait,

			/// <summary>
			/// Fes_Max comes after the second batch of Fes members, so the numeric span from
			/// Fes_Init up to Fes_Max also covers Fes_Save through Fes_ConfigWait.
			/// </summary>
			Fes_Max
			#endregion

			#region 画像選択肢
			,
			// 画像選択肢
			ImageSelect_Init,
			ImageSelect_Init2,
			ImageSelect_Init3,
			ImageSelect_Init4,
			ImageSelect_Wait,
			ImageSelect_End,
			ImageSelect_End2,
			ImageSelect_End3,
			ImageSelect_Redraw,
			ImageSelect_Max
			#endregion

			#region ポーズ
			,
			// ポーズ
			Pause_Init,
			Pause_Wait,
			Pause_UpdateBank,
			Pause_End,
			Pause_Max
			#endregion

			#region メッセージウインドウの変更
			,
			// メッセージウインドウの変更
			ChangeMessageWindow_Init,

			ChangeMessageWindow_Wait,

			ChangeMessageWindow_Change,
			ChangeMessageWindow_Change2,

			ChangeMessageWindow_Out1,
			ChangeMessageWindow_Out2,

			ChangeMessageWindow_End,

			ChangeMessageWindow_Max

			#endregion

			#region メッセージウインドウのフェード
			,
			// メッセージウインドウのフェード
			FadeMessageWindow_OffInit,
			FadeMessageWindow_OffWait,
			FadeMessageWindow_OffOut,
			FadeMessageWindow_OnInit,
			FadeMessageWindow_OnWait,
			FadeMessageWindow_OnOut,
			FadeMessageWindow_Max

			#endregion

			#region コンフィグ
			,
			Config_Init,
			Config_fadeOut,
			Config_FadeOutWait,			// フェード待ち
			Config_FadeOutWait2,		// フェード待ち2
			Config_Wait,
			Config_FadeOutSkip1,		// フェード終了
			Config_FadeOutSkip2,
			Config_FadeIn,				// フェードイン
			Config_FadeIn2,
			Config_FadeIn3,
			Config_FadeInSkip1,			// フェードイン スキップ版
			Config_FadeInSkip2,
			Config_FadeInSkip3,
			Config_FadeInWait,			// フェードインの終了待ち
			Config_End,

			Config_Max
			#endregion

			#region fex選択肢
			,
			// fex選択肢
			FexSelect_Init,
			FexSelect_Wait,
			FexSelect_End,
			FexSelect_OutWait,		// アウトアニメーションの終了待ち
			FexSelect_Max
			#endregion

			#region fex情報２
			,
			// fex情報２
			FexInfo2_Init,
			FexInfo2_Wait,
			FexInfo2_End,
			FexInfo2_OutWait,		// アウトアニメーションの終了待ち
			FexInfo2_Max
			#endregion

			#region fexの終了状態制御
			,
			// fexの終了状態制御
			FexEnd_Init,
			FexEnd_Wait,
			FexEnd_End,
			FexEnd_Max
			#endregion

			#region バックログ上でのselect
			,
			// バックログ上でのselect
			Fselect_Init,
			Fselect_Wait,
			Fselect_End,
			Fselect_Max
			#endregion

			#region ExtendButton
			,
			ExtendButton_Init,
			ExtendButton_Init2,
			ExtendButton_Init3,
			ExtendButton_Wait,
			ExtendButton_End,
			ExtendButton_End2,
			ExtendButton_End3,
			ExtendButton_Max
			#endregion

			#region 履歴表示ログでの戻り
			,
			LogReturn_Init,
			LogReturn_InitFade,		// 初期化のためにフェードアウト
			LogReturn_Load,
			LogReturn_Skip1,
			LogReturn_Skip2,
			LogReturn_Skip3,
			LogReturn_Skip4,
			LogReturn_Fade1,
			LogReturn_Fade2,
			LogReturn_Fade3,
			LogReturn_End,
			LogReturn_End2,
			LogReturn_End3,
			LogReturn_Max
			#endregion

			#region ExtendOsawari
			,
			ExtendOsawari_Init,
			ExtendOsawari_Wait,
			ExtendOsawari_Exit,
			ExtendOsawari_Exit2,
			ExtendOsawari_Check,
			ExtendOsawari_Play,
			ExtendOsawari_Max
			#endregion
			
			#region EmotionPosition
			,
			EmotionPosition_Init,
			EmotionPosition_Wait,
			EmotionPosition_UpdateBank,
			EmotionPosition_Stop,
			EmotionPosition_Play,
			EmotionPosition_ResetOffset,
			EmotionPosition_End,
			/// <summary>
			/// As the final member, EmotionPosition_Max has no comma after it; a group appended
			/// below needs a leading comma, as the other regions use.
			/// </summary>
			EmotionPosition_Max
			#endregion
		}
	}
}
