/*
 * Plain settings loaded through Unity's JsonUtility: screen and system options, and text and
 * auto-mode options. Both classes implement ISerializationCallbackReceiver, so OnAfterDeserialize
 * runs after each JSON load; SystemSetting uses it to rebuild ScreenSize and fmplMaskRect, which
 * are not read from the stored values directly. TextConfig keeps a separate default instance
 * registered through SetDefault, and Reset copies the user-changeable options back from it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DalraDor.Save;

namespace DalraDor.Config
{
	public struct Size
	{
		public int Width;
		public int Height;
		public Size( int width, int height)
		{
			Width = width;
			Height = height;
		}
	}
	public struct Vram
	{
		public int Width;
		public int Height;
		/// <summary>
		/// Defaults of 1024 apply only when the constructor is called with at least one argument;
		/// new Vram() with no arguments binds to the struct's implicit parameterless constructor
		/// and gives 0 × 0.
		/// </summary>
		public Vram( int width = 1024, int height = 1024)
		{
			Width = width;
			Height = height;
		}
	}
    
    public class SystemSetting : ISerializationCallbackReceiver
    {
        public List<string> RegistImagePrifix;
        public int flagSceneMode;
        [SerializeField]
        public int ScreenWidth = 1280;
        public int ScreenHeight = 720;
        public string JumpMessage = "";
        public int LogLineLimit = 100;
        public int LogReturnVarIndex = 519;
        public float ScreenMag = 1.0f;
        public bool clearScreenSaveLoad = true;
        public bool clearScreenConfig = true;

        public List<string> ExtraButton;

        public int interruptionSaveDataNo	= 0;

        public string Dictionary = "";
        public int DictionaryApendVar = -1;

        [NonSerialized]
        public Vector2 ScreenSize = new Vector2(1280.0f, 720.0f);
        /// <summary>
        /// Read as two corners, x0, y0, x1, y1, and turned into fmplMaskRect after loading.
        /// </summary>
        public int[] fmplMaskArea;
		public Rect fmplMaskRect = Rect.zero;

        public int[] globalStrVarNo;

        // ウィンドウ閉じようとした時に問い正みするかどうか
        public string WindowCloseDialog;
		public float FesScreenScale = 1.0f;
		public int[] FesScreenPositionShift = new int[2];

        public void OnBeforeSerialize()
        {

        }
        public void OnAfterDeserialize()
        {
            ScreenSize.x = (float)ScreenWidth;
            ScreenSize.y = (float)ScreenHeight;
			if (fmplMaskArea!=null && fmplMaskArea.Length >= 4)
			{
				// Corners become position plus size: {100, 50, 300, 250} gives Rect(100, 50, 200,
				// 200). With fewer than four values the rect keeps its current value, Rect.zero
				// unless set otherwise.
				fmplMaskRect = new Rect(fmplMaskArea[0],fmplMaskArea[1],fmplMaskArea[2] - fmplMaskArea[0],fmplMaskArea[3] - fmplMaskArea[1]);
			}
        }

        /// <summary>
        /// Case-sensitive prefix test against each entry in RegistImagePrifix. A null list gives
        /// false, and an empty entry matches any name.
        /// </summary>
        public bool IsRegistrationImage(string filename)
        {
            if(RegistImagePrifix == null)
            {
                return false;
            }
            foreach(var img in RegistImagePrifix)
            {
                if(filename.StartsWith(img))
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
	/// テキストフロントの設定 
    /// </summary>
    public class TextConfig : ISerializationCallbackReceiver
    {
        /// <summary>
        /// オートモードのスピード 絶対時間指定
        /// </summary>
        public int AutoModeSpeedBase
        {
            get
            {
                // AutoModeSpeed is clamped into the table's range instead of indexing past it.
                // With the default table, speed 3 gives 12, speed 15 gives the last entry 35, and
                // -1 gives the first entry 0. An empty table gives 0.
                if (AutoModeSpeedBaseTable.Length == 0)
                {
                    return 0;
                }
                if (AutoModeSpeed < 0)
                {
                    return AutoModeSpeedBaseTable[0];
                }
                else if (AutoModeSpeed >= AutoModeSpeedBaseTable.Length)
                {
                    return AutoModeSpeedBaseTable[AutoModeSpeedBaseTable.Length - 1];
                }
                return AutoModeSpeedBaseTable[AutoModeSpeed];
            }
        }

        /// <summary>
        /// オートモードのスピード ページ送り判定ボタンを押されてからの加算時間
        /// </summary>
        public int AutoModeSpeedChar
        {
            get
            {
                // Same clamping as AutoModeSpeedBase, against the per-character table: speed 3
                // gives 7 and speed 20 gives the last entry, 20.
                if (AutoModeSpeedCharTable.Length == 0)
                {
                    return 0;
                }
                if (AutoModeSpeed < 0)
                {
                    return AutoModeSpeedCharTable[0];
                }
                else if (AutoModeSpeed >= AutoModeSpeedCharTable.Length)
                {
                    return AutoModeSpeedCharTable[AutoModeSpeedCharTable.Length - 1];
                }
                return AutoModeSpeedCharTable[AutoModeSpeed];
            }
        }

        // PlayCharVoicePCMでボイス再生を指定したとき、次のメッセージに進んだら停止するかどうか
        public bool StopPcmNextMessage = false;

        /// <summary>
        /// ウィンドウの透過度 値が大きいほど透明になる。絶対値で0〜255
        /// </summary>
        [SerializeField]
        public int MessageWindowAlpha = 80;

        /// <summary>
        /// メッセージウィンドウのスクロールスピード
        /// </summary>
        public int MessageScrollSpeed = 2;

        /// <summary>
        /// オートモードのスピード 値が大きいほどスピードが速くなる 絶対値で0〜10
        /// </summary>
        public int AutoModeSpeed = 3;

        /// <summary>
        /// メッセージウィンドウのスクロール時間をスキップする
        /// </summary>
        public bool SkipScrollReadMessage = true;

        /// <summary>
        /// 未読スキップを許可するか
        /// </summary>
        public bool EnableSkipUnreadMessage = false;

        /// <summary>
        /// オートモードのスピード 絶対時間指定
        /// </summary>
        public int[] AutoModeSpeedBaseTable = new int[] { 0, 3, 6, 12, 15, 16, 17, 21, 25, 29, 35 };

        /// <summary>
        /// オートモードのスピード ページ送り判定ボタンを押されてからの加算時間
        /// </summary>
        public int[] AutoModeSpeedCharTable = new int[] { 0, 5, 7, 7, 5, 9, 12, 11, 12, 16, 20 };

        /// <summary>
        /// 選択肢が出た場合にオートモードを継続するかどうか
        /// </summary>
        public bool ContinueAutoAfterSelected = false;

		/// <summary>
		/// オートモード停止は通過しているメッセージまで
		/// </summary>
		public bool WaitPcmAtAuto = true;

        /// <summary>
        /// 選択肢が出た場合にスキップモードを継続するかどうか
        /// </summary>
        public bool ContinueSkipAfterSelected = false;

        /// <summary>
        /// 決定ボタンを押したときに次のページに進むかどうか
        /// </summary>
        public bool PressDecideToNextAtAuto = false;


        /// <summary>
        /// 未読文章の色を変更するかどうか 
        /// </summary>
        public bool ChangeColorReadMessage = false;

        /// <summary>
        /// 選択済み文章の色を変更するかどうか
        /// </summary>
        public bool ChangeColorSelectedChoice = false;

        /// <summary>
        /// デフォルト設定を記録
        /// </summary>
        [NonSerialized]
        TextConfig defaultConfing = null;

        public void OnBeforeSerialize()
        {
        }
        public void OnAfterDeserialize()
        {

        }

        /// <summary>
        /// デフォルトデータを登録
        /// </summary>
        /// <param name="defaultValue">デフォルト値</param>
        public void SetDefault(TextConfig defaultValue)
        {
            // Only the reference is kept and Reset reads it later, so changes made to the default
            // object show up in the next Reset. The field is marked NonSerialized and is not
            // written to JSON.
            defaultConfing = defaultValue;
        }

        /// <summary>
        /// Without a registered default, only the empty OnAfterDeserialize runs and nothing
        /// changes. selectFont is not among the restored fields.
        /// </summary>
        public void Reset()
        {
            if (defaultConfing!=null)
            {
                this.MessageWindowAlpha                         = defaultConfing.MessageWindowAlpha;
                this.MessageScrollSpeed                         = defaultConfing.MessageScrollSpeed;
                this.AutoModeSpeed                              = defaultConfing.AutoModeSpeed;
                this.StopPcmNextMessage                         = defaultConfing.StopPcmNextMessage;
                this.EnableSkipUnreadMessage                    = defaultConfing.EnableSkipUnreadMessage;
                this.SkipScrollReadMessage                      = defaultConfing.SkipScrollReadMessage;
                this.ContinueAutoAfterSelected                  = defaultConfing.ContinueAutoAfterSelected;
                this.ContinueSkipAfterSelected                  = defaultConfing.ContinueSkipAfterSelected;
                this.WaitPcmAtAuto                              = defaultConfing.WaitPcmAtAuto;
                this.PressDecideToNextAtAuto                    = defaultConfing.PressDecideToNextAtAuto;
                // The table arrays are reused when their lengths match and reallocated otherwise,
                // then filled with CopyTo. This object therefore never shares an array with the
                // default, and later edits to one do not reach the other.
                if (AutoModeSpeedBaseTable.Length != defaultConfing.AutoModeSpeedBaseTable.Length)
                {
                    AutoModeSpeedBaseTable = new int[defaultConfing.AutoModeSpeedBaseTable.Length];
                }
                defaultConfing.AutoModeSpeedBaseTable.CopyTo(AutoModeSpeedBaseTable, 0);
                if (AutoModeSpeedCharTable.Length != defaultConfing.AutoModeSpeedCharTable.Length)
                {
                    AutoModeSpeedCharTable = new int[defaultConfing.AutoModeSpeedCharTable.Length];
                }
                defaultConfing.AutoModeSpeedCharTable.CopyTo(AutoModeSpeedCharTable, 0);
                
                this.ChangeColorReadMessage                     = defaultConfing.ChangeColorReadMessage;
                this.ChangeColorSelectedChoice                  = defaultConfing.ChangeColorSelectedChoice;
            }
            OnAfterDeserialize();
        }
        

        // 文字のフェイスID
        public string selectFont = "";
    }
}
