/*
 * Wraps a single message window script and turns game-side requests into named handler calls on
 * its FeScriptPlayer; most calls are guarded so they do nothing when no window is loaded. Message
 * text and name travel through global string variables 1000 and 1001 before MES_SETSTRING and
 * MES_SETNAME run. Window images go through variables from 900 upward, and queries read the
 * handler's answer from the player's private variables. The class also keeps its own copy of the
 * current message and name, display flags, button flags and a list of reference graphics that
 * ChangeWindow re-registers on each new window. Button enabling, state sending and presses are
 * mirrored to cs2Data.menuWindow.
 */
using System.Collections.Generic;
using DalraDor.Module.FeScript;
using static DalraDor.Module.Setting.WndInfo;
using UnityEngine;

namespace DalraDor.Module.DalraDor2
{
    public class Cs2MessageWindow
    {
        /// <summary>
        /// ChangeWindow passes Normal, Auto and Skip to the script as 0, 1 and 2, and ChangeMode
        /// sends the same numbers by casting.
        /// </summary>
        public enum Mode
        {
            Normal,
            Auto,
            Skip,
        }
        /// <summary>
        /// Each value indexes the button state arrays here and in Cs2MenuWindow; FAVORITEVOICE must
        /// stay last because it sizes those arrays.
        /// </summary>
        public enum BUTTON
        {
            SKIP,
            AUTO,
            LOG,
            JUMP,
            BACK,
            CONFIG,
            SAVE,
            LOAD,
            HIDE,
            VOICE,
            QSAVE,
            QLOAD,
            FAVORITEVOICE,
        }

        public TaskFeScript taskMessageWindow { get; private set; }
        private FeScriptPlayer fesPlayer;

        public bool isDisplay { get; private set; }
        public bool isDrawText { get; private set; }
        /// <summary>
        /// Set by WaitInput and reset by Clear.
        /// </summary>
        public bool dispInputWait = false;
        private int[] buttonState = new int[(int)BUTTON.FAVORITEVOICE + 1];
        private Cs2Player cs2Player;
        private Cs2Data cs2Data;
        /// <summary>
        /// Accumulates every SetString text whether or not it was drawn; emptied by Clear and
        /// ClearSaveMessage.
        /// </summary>
        public string currentMessage { get; private set; } = "";
        public string currentName { get; private set; }
        private bool updateButtonState;	//メニュー更新フラグ
        /// <summary>
        /// Graphics registered through SetReferenceGraphic, kept so that a replacement window can
        /// receive them again.
        /// </summary>
        private List<CsGraphic> referenceGraphicList = new();


        public Cs2MessageWindow(Cs2Player player, Cs2Data data)
        {
            cs2Player = player;
            cs2Data = data;
            for (int i = 0; i < buttonState.Length; i++)
            {
                buttonState[i] = 1;
            }

            ChangeWindow(cs2Player.GetCurrentMode(cs2Data));
        }

        public void Dispose()
        {
            ReleaseWindow();
        }

        private void ReleaseWindow()
        {
            if (taskMessageWindow != null)
            {
                taskMessageWindow.EndTask();
                taskMessageWindow = null;
            }
        }

        public void PreChangeWindow(Mode mode)
        {
        }

        public void ChangeWindow(Mode mode)
        {
            // Any existing window task is ended first. With no current window set the method
            // returns with no task, which makes the guarded methods do nothing.
            ReleaseWindow();
            WndSet wndSet = cs2Data.wndInfo.GetCurrentSet();
            if (wndSet == null)
                return;
            WndSet.Info info = wndSet.Mes;
            isDisplay = false;
            taskMessageWindow = ModuleFeScript.FeScript.LoadScript(info.script, null) as TaskFeScript;
            if (taskMessageWindow != null)
            {
                ResetParentTask(cs2Player.GetTask());

                // set string variable
                var strVariable = SingletonClass<GlobalData>.Instance.stringVariable;
                // Image names go into string variables 900, 901 and onward before the script
                // starts, so it can read them.
                for (int i = 0; i < info.img.Count; i++)
                {
                    strVariable.SetVariable(900 + i, info.img[i]);
                }

                fesPlayer = taskMessageWindow.fesPlayer;
                // Initialize comes before SetInitializeVariable and Start; the single initial
                // variable is the mode number.
                fesPlayer.Initialize(global::DalraDor.SystemData.ReferenceVram.System, 1000);
                var param = new int[]
                {
                    mode switch
                    {
                        Mode.Normal => 0,
                        Mode.Auto => 1,
                        Mode.Skip => 2,
                        _ => 0,
                    }
                };
                fesPlayer.SetInitializeVariable(param);
                global::DalraDor.DalraDor.Log("ChangeWindow");
                fesPlayer.Start();
                ScreenShift(true);
                // Re-adds every graphic from referenceGraphicList to the new player.
                ResetReferenceGraphic();

                updateButtonState = true;
            }
        }

        public void ResetParentTask(TaskCs2Scene parent)
        {
            // Needs a loaded window, since taskMessageWindow is used without a null check.
            taskMessageWindow.SetParent(parent);
            cs2Player = parent.GetPlayer();
            cs2Data = cs2Player.GetCs2Data();
        }

        public void SetString(string text)
        {
            SingletonClass<DevelopManager>.Instance.DebugInfo?.AddMessageText(text);
            // Nothing reaches the script when mesDraw is off, but the text is still added to
            // currentMessage below.
            if (fesPlayer != null && cs2Data.mesDraw)
            {
                SingletonClass<GlobalData>.Instance.stringVariable.SetVariable(1000, text);
                fesPlayer.CallHandler("MES_SETSTRING", null, 0, null, allowAutoLabel: true);
            }
            currentMessage += text;
        }

        public void SetName(string text, int id = 0)
        {
            SingletonClass<DevelopManager>.Instance.DebugInfo?.AddMessageText(text);
            if (fesPlayer != null && cs2Data.mesDraw)
            {
                SingletonClass<GlobalData>.Instance.stringVariable.SetVariable(1001, text);
                fesPlayer.CallHandler("MES_SETNAME", null, 0, new int[] { id }, allowAutoLabel: true);
            }
            // Appends rather than replaces, so several calls before Clear join their text.
            currentName += text;
        }

        public void Draw(int mark = -1)
        {
            if (fesPlayer != null && cs2Data.mesDraw)
            {
                fesPlayer.CallHandler("MES_DRAW", null, 0, new int[] { mark }, allowAutoLabel: false);
            }
            // Marked as drawn even when no player exists or mesDraw is off.
            isDrawText = true;
        }

        public void Clear()
        {
            SingletonClass<DevelopManager>.Instance.DebugInfo?.ClearMessageText();
            if (fesPlayer != null)
            {
                fesPlayer.CallHandler("MES_CLEAR", null, 0, null, allowAutoLabel: true);
            }
            isDrawText = false;
            dispInputWait = false;
            currentMessage = "";
            currentName = "";
            // Empties the shared string variables so a later read does not see the old message or
            // name.
            StringVariable var = SingletonClass<GlobalData>.Instance.stringVariable;
            var.SetVariable(1000, "");
            var.SetVariable(1001, "");
        }

        public void ClearSaveMessage()
        {
            // Resets only the local copies; the script and the string variables keep their
            // contents.
            currentMessage = "";
            currentName = "";
        }

        public void Input()
        {
            if (fesPlayer != null)
            {
                fesPlayer.CallHandler("MES_INPUT", null, 0, null, allowAutoLabel: false);
            }
        }

        public void LineFeed()
        {
            if (fesPlayer != null)
            {
                fesPlayer.CallHandler("MES_LINEFEED", null, 0, null, allowAutoLabel: false);
            }
        }

        public void SetMark()
        {
            if (fesPlayer != null)
            {
                fesPlayer.CallHandler("MES_SETMARK", null, 0, null, allowAutoLabel: false);
            }
        }

        public bool IsDraw()
        {
            bool result = false;
            if (fesPlayer != null)
            {
                fesPlayer.CallHandler("MES_ISDRAW", null, 0, null, allowAutoLabel: false);
                // The handler leaves its answer in private variable 0, and nonzero means true;
                // without a player the result is false.
                result = fesPlayer.GetPrivateVariable(0) != 0 ? true : false;
            }
            return result;
        }

        public void Skip()
        {
            if (fesPlayer != null)
            {
                fesPlayer.CallHandler("MES_SKIP", null, 0, null, allowAutoLabel: false);
            }
        }

        public void Show(bool show)
        {
            if (fesPlayer != null)
            {
                var param = new int[1];
                // ForceMesWndDel makes the script always receive 0, yet the flow message and
                // isDisplay still follow the show argument.
                if (cs2Data.ForceMesWndDel)
                {
                    param[0] = 0;
                }
                else
                {
                    param[0] = show ? 1 : 0;
                }
                fesPlayer.CallHandler("MES_SHOW", null, 0, param, allowAutoLabel: false);
                if (show)
                {
                    cs2Player.flowManager.Message(Cs2FlowManager.FlowMessage.ShowWindow);
                }
                else
                {
                    cs2Player.flowManager.Message(Cs2FlowManager.FlowMessage.HideWindow);
                }
            }
            isDisplay = show;
        }

        public void PreShow(bool show)
        {
            // Updates only the flag, without telling the script or the flow manager.
            isDisplay = show;
        }

        public void WaitInput(bool show, bool page)
        {
            if (fesPlayer != null)
            {
                // Parameters are show and page, each as 1 or 0.
                var param = new int[2]
                {
                    show ? 1 : 0,
                    page ? 1 : 0,
                };
                fesPlayer.CallHandler("MES_WAITINPUT", null, 0, param, allowAutoLabel: false);
            }
            dispInputWait = show;
        }

        public void EnableButton(BUTTON button, bool enable)
        {
            int index = (int)button;
            if ((buttonState[index] == 0 && enable == true) || (buttonState[index] != 0 && enable == false))
            {
                updateButtonState = true;
                buttonState[index] = enable ? 1 : 0;
            }
            // The menu window keeps its own state and its own change check, so it is told on every
            // call.
            cs2Data.menuWindow.EnableButton(button, enable);
        }

        public bool IsEnableButton(BUTTON button)
        {
            int index = (int)button;
            return buttonState[index] != 0 ? true : false;
        }

        public void SetState()
        {
            if (fesPlayer != null)
            {
                if (updateButtonState)
                {
                    fesPlayer.CallHandler("MES_SETSTATE", null, 0, buttonState, allowAutoLabel: false);
                    updateButtonState = false;
                }
            }
            // Runs even without a message player, so the menu state is still sent.
            cs2Data.menuWindow.SetState();
        }

        public void ChangeConfig()
        {
            if (fesPlayer != null)
            {
                fesPlayer.CallHandler("MES_CHANGECONFIG", null, 0, null, allowAutoLabel: false);
            }
        }

        public void SetAlpha(int alpha)
        {
            if (fesPlayer != null)
            {
                fesPlayer.CallHandler("MES_ALPHA", null, 0, new int[] { alpha }, allowAutoLabel: false);
            }
        }

        // QSave完了表示
        public void CompQSave()
        {
            if (fesPlayer != null)
            {
                fesPlayer.CallHandler("MES_COMP_QSAVE", null, 0, null, allowAutoLabel: false);
            }
        }

        public void PushButton(int button, bool push)
        {
            if (fesPlayer != null)
            {
                int[] param = new int[2]
                {
                        button,
                        push ? 1 : 0,
                };
                fesPlayer.CallHandler("MES_PUSH", null, 0, param, allowAutoLabel: false);
            }
            cs2Data.menuWindow.PushButton(button, push);
        }

        public void SetScrollSpeed(int speed)
        {
            if (fesPlayer != null)
            {
                fesPlayer.CallHandler("MES_SCROLLSPD", null, 0, new int[] { speed }, allowAutoLabel: false);
            }
        }

        public void SetFace(int bank, CsGraphic image, bool restore = false)
        {
            if (fesPlayer != null)
            {
                image.GetUpdatePosition(out Vector3 pos);
                image.GetUpdateColor(out Color32 col);
                // Marks the image as displayed before its values are sent.
                image.SetStatusDisplay(true);
                // Parameters are bank, the reference id (or -1 when the image has no file name),
                // x, y and alpha. With restore the position is sent as 0,0; otherwise the update
                // position is truncated to int.
                int[] param = new int[5]
                {
                    bank,
                    string.IsNullOrEmpty(image.GetFilename()) ? -1 : image.referenceId,
                    0,
                    0,
                    0,
                };
                if (!restore)
                {
                    param[2] = (int)pos.x;
                    param[3] = (int)pos.y;
                }
                else
                {
                    param[2] = 0;
                    param[3] = 0;
                }
                param[4] = col.a;
                fesPlayer.CallHandler("MES_SETFACE", null, 0, param, allowAutoLabel: false);
            }
        }

        public void ClearFace(int bank)
        {
            if (fesPlayer != null)
            {
                // Uses the same handler as SetFace, with reference id -1 and zero position and
                // alpha.
                int[] param = new int[5]
                {
                    bank,
                    -1,
                    0,
                    0,
                    0,
                };
                fesPlayer.CallHandler("MES_SETFACE", null, 0, param, allowAutoLabel: false);
            }
        }

        public void SetNamePos(int pos)
        {
            if (fesPlayer != null)
            {
                fesPlayer.CallHandler("MES_NAMEPOS", null, 0, new int[] { pos }, allowAutoLabel: false);
            }
        }

        public void ChangeMode(Mode mode)
        {
            if (fesPlayer != null)
            {
                int[] param = new int[1]
                {
                    (int)mode
                };
                fesPlayer.CallHandler("MES_MODE", null, 0, param, allowAutoLabel: false);
            }
        }

        public void SelectMode(bool select)
        {
            if (fesPlayer != null)
            {
                int[] param = new int[1]
                {
                    select ? 1 : 0
                };
                fesPlayer.CallHandler("MES_SELECT", null, 0, param, allowAutoLabel: false);
            }
        }

        public void DragRelease()
        {
            if (fesPlayer != null)
            {
                fesPlayer.CallHandler("MES_DRAGRELEASE", null, 0, null, allowAutoLabel: false);
            }
        }

        public void SetPosition(int x, int y)
        {
            if (fesPlayer != null)
            {
                int[] param = new int[2] { x, y };
                fesPlayer.CallHandler("MES_POS", null, 0, param, allowAutoLabel: false);
            }
        }

        public Vector2Int GetPosition()
        {
            Vector2Int vector2 = Vector2Int.zero;
            if (fesPlayer != null)
            {
                fesPlayer.CallHandler("MES_GETPOS", null, 0, null, allowAutoLabel: false);
                // The handler writes x to private variable 0 and y to private variable 1; without
                // a player the result is (0,0).
                vector2.x = fesPlayer.GetPrivateVariable(0);
                vector2.y = fesPlayer.GetPrivateVariable(1);
            }
            return vector2;
        }

        public void ScreenShift(bool reset)
        {
            if (fesPlayer != null)
            {
                // Only a reset is sent, as MES_SHIFT with 0; passing false does nothing.
                if (reset)
                {
                    fesPlayer.CallHandler("MES_SHIFT", null, 0, new int[] { 0 }, allowAutoLabel: false);
                }
            }
        }

        public void SetNameColor(Color32 col)
        {
            if (fesPlayer != null)
            {
                // Only red, green and blue are sent; the alpha channel is dropped.
                var param = new int[3];
                param[0] = col.r;
                param[1] = col.g;
                param[2] = col.b;
                fesPlayer.CallHandler("MES_SETNAMECOLOR", null, 0, param, allowAutoLabel: false);
            }
        }

        public int GetLineCount()
        {
            int result = 0;
            if (fesPlayer != null)
            {
                fesPlayer.CallHandler("MES_LINECOUNT", null, 0, null, allowAutoLabel: false);
                result = fesPlayer.GetPrivateVariable(0);
            }
            return result;
        }

        public void EnterLog()
        {
            if (fesPlayer != null)
            {
                fesPlayer.CallHandler("MES_ENTER_HIST", null, 0, null, allowAutoLabel: false);
            }
        }

        public void FocusMenu()
        {
            if (fesPlayer != null)
            {
                // Skipped when the window task already is the active input task.
                if (SingletonMonoBehaviour<Cs2InputManager>.Instance.ActiveTask != taskMessageWindow)
                {
                    fesPlayer.CallHandler("MES_FOCUSMENU", null, 0, null, allowAutoLabel: false);
                }
            }
        }

        public void LoadData()
        {
            if (fesPlayer != null)
            {
                fesPlayer.CallHandler("MES_LOADDATA", null, 0, null, allowAutoLabel: false);
            }
        }

        public void SetReferenceGraphic(CsGraphic cg)
        {
            // fesPlayer is used without a null check here and in ClearReferenceGraphic,
            // ResetReferenceGraphic and Pause, so these need a loaded window.
            fesPlayer.AddReferenceGraphic(cg);
            referenceGraphicList.Add(cg);
        }

        public void ClearReferenceGraphic()
        {
            fesPlayer.ClearReferenceGraphic();
            referenceGraphicList.Clear();
        }

        private void ResetReferenceGraphic()
        {
            fesPlayer.ClearReferenceGraphic();
            foreach (var cg in referenceGraphicList)
            {
                fesPlayer.AddReferenceGraphic(cg);
            }
        }

        public void Pause(bool pause)
        {
            // Uses Sleep and Resume on the player rather than a handler call.
            if (pause)
            {
                fesPlayer.Sleep();
            }
            else
            {
                fesPlayer.Resume();
            }
        }

        public void SendTips(int id)
        {
            if (fesPlayer != null)
            {
                fesPlayer.CallHandler("MES_TIPS", null, 0, new int[] { id }, allowAutoLabel: false);
            }
        }

        public void SetReadStatus(bool read)
        {
            if (fesPlayer != null)
            {
                fesPlayer.CallHandler("MES_READ", null, 0, new int[] { read ? 1 : 0 }, allowAutoLabel: false);
            }
        }

        public void OnChangeLanguage()
        {
            taskMessageWindow?.ChangeLanguage();
        }
    }
}
