/*
 * Drives the menu scripts of the current window set, with one TaskFeScript and its FeScriptPlayer
 * per menu entry; the array sizes are fixed in the constructor from the set's menu count.
 * ChangeWindow ends any running menu tasks, then loads, initializes and starts new ones. Most
 * other methods broadcast a named handler call with int parameters to every loaded player. Button
 * enable flags are kept locally and are sent through MENU_SETSTATE only when SetState runs after a
 * change.
 */
using DalraDor.Module.FeScript;
using static DalraDor.Module.Setting.WndInfo;
using UnityEngine;

namespace DalraDor.Module.DalraDor2
{
    public class Cs2MenuWindow
    {
        private TaskFeScript[] taskMenuWindow;
        private FeScriptPlayer[] fesPlayer;
        /// <summary>
        /// One slot per Cs2MessageWindow.BUTTON value, holding 1 for enabled and 0 for disabled;
        /// all slots start at 1.
        /// </summary>
        private int[] buttonState = new int[(int)Cs2MessageWindow.BUTTON.FAVORITEVOICE + 1];
        private Cs2Player cs2Player;
        private Cs2Data cs2Data;
        private bool updateButtonState;	//メニュー更新フラグ

        public Cs2MenuWindow(Cs2Player player, Cs2Data data)
        {
            cs2Player = player;
            cs2Data = data;
            for (int i = 0; i < buttonState.Length; i++)
            {
                buttonState[i] = 1;
            }
            WndSet wndSet = cs2Data.wndInfo.GetCurrentSet();
            // When there is no current window set, the arrays are empty, so ReleaseWindow, IsOpen
            // and the other methods that index them do nothing.
            if (wndSet != null) {
                taskMenuWindow = new TaskFeScript[wndSet.Menu.Length];
                fesPlayer = new FeScriptPlayer[wndSet.Menu.Length];
            } else {
                taskMenuWindow = new TaskFeScript[0];
                fesPlayer = new FeScriptPlayer[0];
            }
            ChangeWindow();
        }

        public void Dispose()
        {
            ReleaseWindow();
        }

        private void ReleaseWindow()
        {
            for (var i = 0; i < taskMenuWindow.Length; i++)
            {
                if (taskMenuWindow[i] != null)
                {
                    taskMenuWindow[i].EndTask();
                    taskMenuWindow[i] = null;
                }
            }
        }

        public void ChangeWindow()
        {
            ReleaseWindow();
            WndSet wndSet = cs2Data.wndInfo.GetCurrentSet();
            if (wndSet == null)
                return;
            if (wndSet.Menu == null)
                return;
            // Only as many menus load as the arrays had room for at construction; entries beyond
            // that in a later window set are not loaded.
            for (int i = 0; i < taskMenuWindow.Length; i++)
            {
                if (i < wndSet.Menu.Length)
                {
                    if (wndSet.Menu[i] != null)
                    {
                        taskMenuWindow[i] = ModuleFeScript.FeScript.LoadScript(wndSet.Menu[i].script, null) as TaskFeScript;
                        if (taskMenuWindow[i] != null)
                        {
                            // Reparents every menu task loaded so far, and refreshes cs2Player and
                            // cs2Data from the parent.
                            ResetParentTask(cs2Player.GetTask());
                            fesPlayer[i] = taskMenuWindow[i].fesPlayer;
                            fesPlayer[i].Initialize(global::DalraDor.SystemData.ReferenceVram.System, 1000);
                            fesPlayer[i].Start();
                            // Forces the next SetState to send the full button state to the new
                            // scripts.
                            updateButtonState = true;
                        }
                    }
                }
                else
                {
                    break;
                }
            }
        }

        public void ResetParentTask(TaskCs2Scene parent)
        {
            for (int i = 0; i < taskMenuWindow.Length; i++)
            {
                if (taskMenuWindow[i] != null)
                {
                    taskMenuWindow[i].SetParent(parent);
                    // These are refreshed only when at least one menu task exists.
                    cs2Player = parent.GetPlayer();
                    cs2Data = cs2Player.GetCs2Data();
                }
            }
        }

        public void EnableButton(Cs2MessageWindow.BUTTON button, bool enable)
        {
            int index = (int)button;
            // The update flag is raised only on an actual change, so repeated calls with the same
            // value send nothing.
            if ((buttonState[index] == 0 && enable == true) || (buttonState[index] != 0 && enable == false))
            {
                updateButtonState = true;
                buttonState[index] = enable ? 1 : 0;
            }
        }

        public bool IsEnableButton(Cs2MessageWindow.BUTTON button)
        {
            int index = (int)button;
            return buttonState[index] != 0 ? true : false;
        }

        public void SetState()
        {
            if (updateButtonState)
            {
                SendMessage("MENU_SETSTATE", buttonState);
                updateButtonState = false;
            }
        }

        public void PushButton(int button, bool push)
        {
            // Parameters are the button index followed by 1 for pressed or 0 for released.
            int[] param = new int[2]
            {
                button,
                push ? 1 : 0,
            };
            SendMessage("MENU_PUSH", param);
        }

        public bool IsOpen()
        {
            var result = false;
            // Each player answers MENU_ISOPEN in its private variable 0. The result is true if any
            // player reports nonzero, and false when no player is loaded.
            for (int i = 0; i < fesPlayer.Length; i++)
            {
                if (fesPlayer[i] != null)
                {
                    fesPlayer[i].CallHandler("MENU_ISOPEN", null, 0, null, allowAutoLabel: false);
                    if (fesPlayer[i].GetPrivateVariable(0) != 0)
                    {
                        result = true;
                    }
                }
            }
            return result;
        }

        public void Close()
        {
            SendMessage("MENU_CLOSE", null);
        }

        public void Pause(bool pause)
        {
            for (int i = 0; i < fesPlayer.Length; i++)
            {
                if (fesPlayer[i] != null)
                {
                    fesPlayer[i].Pause(pause);
                }
            }
        }

        private void SendMessage(string message, int[] param)
        {
            for (int i = 0; i < fesPlayer.Length; i++)
            {
                if (fesPlayer[i] != null)
                {
                    fesPlayer[i].CallHandler(message, null, 0, param, allowAutoLabel: false);
                }
            }
        }

        public void OnChangeLanguage()
        {
            for (int i = 0; i < taskMenuWindow.Length; i++)
            {
                taskMenuWindow[i]?.ChangeLanguage();
            }
        }
    }

}
