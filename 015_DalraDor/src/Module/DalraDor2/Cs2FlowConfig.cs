/*
 * Runs the in-game config screen as a frame-driven state machine. Initialize hides the message
 * window and tells the manager config opened. When clearScreenConfig is on, a black top mask fades
 * in over fadeTime and every layer is hidden before the config script starts as a child task. Wait
 * polls that task's exit code: -1 means still running, ExitApplication quits, and any other code
 * ends the task and rebuilds the log if the language changed. After that, layers are restored
 * under an opaque mask that fades out, Exit applies settings and restores input, and the flow
 * pops.
 */
using DalraDor.Config;
using DalraDor.Controller;
using DalraDor.Module.FeScript;
using static DalraDor.Module.ModuleFeScript;
using DalraDor.Script;
using UnityEngine;

namespace DalraDor.Module.DalraDor2;

internal class Cs2FlowConfig : Cs2FlowBase
{
    private enum LocalFlow
    {
        Initialize,
        StartFadeOut,
        FadeOut,
        BootConfig,
        Wait,
        ClearVram,
        StartFadeIn,
        FadeIn,
        Exit,

        Sleep,
    }
    private LocalFlow localFlow;
    private ScriptTask childScriptTask;
    /// <summary>
    /// Handed to the config script as its initialize variables. Slot 0 is always 0 and slot 1
    /// carries exmode.
    /// </summary>
    private int[] initValiable = new int[2];

    /// <summary>
    /// Records whether the message window was visible on entry, so Exit reshows it only if it was.
    /// </summary>
    private bool showMessageWindow;
    private double passTime;
    private CsColorPlane topMask;
    private const double fadeTime = 0.5;
    /// <summary>
    /// Language ID when the config opened; RebuildLog rebuilds only if the config script changed it.
    /// </summary>
    private int langID = -1;

    public Cs2FlowConfig(Cs2FlowManager manager, Cs2FlowManager.Flow flow, TaskCs2Scene task, int exmode) : base(manager, flow, task)
    {
        localFlow = LocalFlow.Initialize;
        topMask = cs2Data.planeTopMask;
        initValiable[0] = 0;
        initValiable[1] = exmode;
        langID = ConfigData.Instance.Language.GetCurrentID();
        // The cursor is hidden as soon as the flow is built, before the first Exec.
        SingletonMonoBehaviour<Cs2InputManager>.Instance.ShowCursor(false);
    }

    public override void Dispose()
    {
        // Ends the config script if the flow is disposed while it is still running.
        if (childScriptTask != null)
        {
            childScriptTask.EndTask();
        }
        childScriptTask = null;
    }

    public override void Exec(float deltaTime)
    {
        switch (localFlow)
        {
            case LocalFlow.Initialize:
                Initialize();
                // clearScreenConfig chooses between the fade-out path and booting the config
                // straight over the current screen.
                if (ConfigData.Instance.SystemSetting.clearScreenConfig)
                {
                    localFlow = LocalFlow.StartFadeOut;
                    break;
                }
                localFlow = LocalFlow.BootConfig;
                break;

            case LocalFlow.StartFadeOut:
                passTime = 0.0;
                topMask.SetStatusDisplay(true);
                // The mask starts as fully transparent black, so FadeOut raises alpha from 0.
                topMask.SetStatusColor(new Color32(0, 0, 0, 0));
                localFlow = LocalFlow.FadeOut;
                break;
            case LocalFlow.FadeOut:
                passTime += deltaTime;
                {
                    // Example: passTime 0.25 gives t 0.5, Lerp gives 127.5 and alpha 127.
                    // Mathf.Lerp clamps t to 0..1, so alpha stays at 255 once passTime overshoots.
                    var alpha = (int)Mathf.Lerp(0.0f, 255.0f, (float)(passTime / fadeTime));
                    topMask.SetStatusColor(new Color32(0, 0, 0, (byte)alpha));
                }
                if (passTime >= fadeTime)
                {
                    // Once the screen is fully black, global motion stops and the desync task is
                    // hidden before the config boots.
                    cs2Data.globalMotionManager.Active(false);
                    cs2Player.HideDesyncTask();
                    localFlow = LocalFlow.BootConfig;
                }
                break;

            case LocalFlow.BootConfig:
                BootConfig();
                localFlow = LocalFlow.Wait;
                break;

            case LocalFlow.Wait:
                // With no child task there is nothing to wait for, so the flow goes straight to
                // restoring the screen or to Exit.
                if (childScriptTask == null)
                {
                    if (ConfigData.Instance.SystemSetting.clearScreenConfig)
                    {
                        localFlow = LocalFlow.ClearVram;
                        break;
                    }
                    localFlow = LocalFlow.Exit;
                    break;
                }
                else if (childScriptTask.ExitCode == (int)Cs2Script.ConfigScriptKind.ExitApplication)
                {
                    childScriptTask.EndTask();
                    childScriptTask = null;
                    // The quit path ends the child task and parks in Sleep, so Exit and PopFlow
                    // never run.
                    Application.runInBackground = false;
                    Application.Quit();
                    localFlow = LocalFlow.Sleep;
                    break;
                }
                else if (childScriptTask.ExitCode == -1)
                {
                    // -1 means the config script is still running, so the same state is checked
                    // again next frame.
                    break;
                }
                else
                {
                    childScriptTask.EndTask();
                    childScriptTask = null;
                    // Any other exit code is a normal close. The log is rebuilt before the screen
                    // is restored.
                    RebuildLog();
                    if (ConfigData.Instance.SystemSetting.clearScreenConfig)
                    {
                        localFlow = LocalFlow.ClearVram;
                        break;
                    }
                    localFlow = LocalFlow.Exit;
                    break;
                }

            case LocalFlow.ClearVram:
                ClearVram();
                localFlow = LocalFlow.StartFadeIn;
                break;

            case LocalFlow.StartFadeIn:
                passTime = 0.0;
                localFlow = LocalFlow.FadeIn;
                break;
            case LocalFlow.FadeIn:
                passTime += deltaTime;
                {
                    // This mirrors FadeOut. At passTime 0.25 alpha is 255 - 127 = 128, and from
                    // 0.5 onward it is 0.
                    var alpha = 255 - (int)Mathf.Lerp(0.0f, 255.0f, (float)(passTime / fadeTime));
                    topMask.SetStatusColor(new Color32(0, 0, 0, (byte)alpha));
                }
                if (passTime >= fadeTime)
                {
                    // The mask stays displayed at alpha 0 until Exit hides it.
                    localFlow = LocalFlow.Exit;
                }
                break;

            case LocalFlow.Exit:
                Exit();
                // Exit restores the scene state first, then the flow removes itself from the
                // manager's stack.
                flowManager.PopFlow();
                break;
            case LocalFlow.Sleep:
                // Terminal state after a quit request; it does nothing.
                break;
        }
    }

    private void Initialize()
    {
        showMessageWindow = cs2Data.messageWindow.isDisplay;
        if (cs2Data.messageWindow.isDisplay)
        {
            cs2Data.messageWindow.Show(false);
        }

        // Tells the manager the config has opened; Exit sends the matching CloseConfig.
        flowManager.Message(Cs2FlowManager.FlowMessage.OpenConfig);
        SingletonMonoBehaviour<Cs2InputManager>.Instance.EnableSceneButton(false);

        // Pairs with CheckSoundExit in Exit, which may reset waitPcmTagTime.
        CheckSoundInit();
    }

    private void BootConfig()
    {
        // The message window stays paused while the config runs; Exit unpauses it.
        cs2Data.messageWindow.Pause(true);

        // コンフィグの開始で一度画面全体からレイヤーを隠す
        if (ConfigData.Instance.SystemSetting.clearScreenConfig)
        {
            SingletonClass<PlaneController>.Instance.TemporaryHideAll(true);
            SingletonClass<EplPlaneController>.Instance.TemporaryHideAll(true);
            SingletonClass<GraphicController>.Instance.TemporaryHideAll(true);
            SingletonClass<EmotePlaneController>.Instance.TemporaryHideAll(true);
            SingletonClass<PlaneController>.Instance.InvalidateAll();
        }

        // コンフィグスクリプト初期化
        childScriptTask = ModuleFeScript.FeScript.LoadScript(Cs2Data.scriptConfig, null);
        // Only a TaskFeScript is set up. It draws into the game VRAM, with button priority 100
        // above the parent background buttons.
        if (childScriptTask is TaskFeScript task)
        {
            task.fesPlayer.Initialize(SystemData.ReferenceVram.Game, cs2Data.parentBgButtonPriority + 100);
            task.fesPlayer.SetInitializeVariable(initValiable);
            task.fesPlayer.Start();
        }
        // The mask is hidden while the config script is shown.
        topMask.SetStatusDisplay(false);
    }

    private void ClearVram()
    {
        // 画面に戻ったときはレイヤーを表示し直す
        SingletonClass<PlaneController>.Instance.TemporaryHideAll(false);
        SingletonClass<EplPlaneController>.Instance.TemporaryHideAll(false);
        SingletonClass<GraphicController>.Instance.TemporaryHideAll(false);
        SingletonClass<EmotePlaneController>.Instance.TemporaryHideAll(false);
        topMask.SetStatusDisplay(true);
        // Layers are shown again under an opaque black mask, so FadeIn reveals them from black
        // instead of popping them in.
        topMask.SetStatusColor(new Color32(0, 0, 0, 255));
        SingletonClass<PlaneController>.Instance.InvalidateAll();
        cs2Data.globalMotionManager.Active(true);
    }

    private void Exit()
    {
        // Settings are applied to the message window and emote manager before the window is shown
        // again.
        UpdateConfig();

        // コンフィグスクリプト削除
        if (childScriptTask != null)
        {
            childScriptTask.EndTask();
        }
        childScriptTask = null;
        topMask.SetStatusDisplay(false);
        cs2Data.messageWindow.Pause(false);
        if (showMessageWindow)
        {
            cs2Data.messageWindow.Show(true);
        }
        flowManager.Message(Cs2FlowManager.FlowMessage.CloseConfig);
        // Applies the volume settings that may have changed in the config.
        AudioManager.Instance.ApplyConfigVolume();
        SingletonMonoBehaviour<Cs2InputManager>.Instance.EnableSceneButton(true);
        SingletonMonoBehaviour<Cs2InputManager>.Instance.ResetVirtualCursorPosition();

        CheckSoundExit();
    }

    private void RebuildLog()
    {
        var config = ConfigData.Instance;
        // Compares against the language ID captured in the constructor, so the log is rebuilt only
        // on a real change.
        if (langID != config.Language.GetCurrentID())
        {
            // 言語情報が変更した場合、ログを再構築する
            if (cs2Data.logInfo != null)
            {
                cs2Data.logInfo.Dispose();
            }
            // The old log is disposed first. The new one uses the current line limit from the
            // settings.
            cs2Data.logInfo = new Cs2LogInfo(cs2Player, ConfigData.Instance.SystemSetting.LogLineLimit);
        }
    }

    private void UpdateConfig()
    {
        cs2Data.messageWindow.ChangeConfig();
        GlobalData.Instance.emoteManager.ApplyConfig();
    }

    public override void OnChangeLanguage()
    {
        // Passes a language change on to the config script while it is open.
        childScriptTask?.ChangeLanguage();
    }
}
