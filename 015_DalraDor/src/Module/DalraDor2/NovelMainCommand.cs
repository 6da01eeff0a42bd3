/*
 * Turns each parsed script command into a NovelCommandModel by looking its name up in a table of
 * handler methods. A handler reads its arguments through param, paramLength and the GetIntParam,
 * GetStringParam and GetTimeParam helpers. It then sets a WaitStatus and usually stores an Action
 * closure that runs after the handler has returned. Values read in the handler itself are fixed
 * when the line is parsed, while raw argument strings captured by the closure are resolved only
 * when the action runs, so they see variable values at that moment. The actions change shared
 * state: cs2Data, cs2Player and its flow manager (onto which many commands push a flow), the
 * integer variables in VariableData and the string variables in GlobalData. A handler that returns
 * null produces no model, and many actions do less or nothing while the player is jumping or
 * replaying through the log.
 */
using DalraDor;
using DalraDor.Config;
using DalraDor.File;
using DalraDor.Localize;
using DalraDor.Module.Setting;
using static DalraDor.Platform;
using DalraDor.Script;
using DalraDor.Status;
using DalraDor.Value;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace DalraDor.Module.DalraDor2
{
    /// <summary>
    /// Command table whose public Command methods each build a model from the current line's
    /// parameters or return null; only the names registered in _Initialize can reach them from a
    /// script.
    /// </summary>
    public class NovelMainCommand : NovelCommandTable<NovelMainCommand>
    {
        /// <summary>
        /// Runs the base initialisation first and then assigns NovelCommands, so any table the base
        /// set up is replaced by this one. The dictionary uses the default case-sensitive string
        /// comparer, so script names must match exactly. Several names share a handler: draw and
        /// rdraw both go to CommandRdraw, wipe and rwipe to CommandRwipe, and py and lua to
        /// CommandLua.
        /// </summary>
        protected override void _Initialize()
        {
            base._Initialize();
            this.NovelCommands = new Dictionary<string, NovelCommandTable<NovelMainCommand>.NovelCommandDelegate>
            {
                { "debug_on", this.CommandDebug_on },
                { "debug_off", this.CommandDebug_off },
                { "next", this.CommandNext },
                { "frameoff", this.CommandFrameoff },
                { "frameon", this.CommandFrameon },
                { "keyskip", this.CommandKeyskip },
                { "wait", this.CommandWait },
                { "bg", this.CommandBg },
                { "cg", this.CommandCg },
                { "eg", this.CommandEg },
                { "fg", this.CommandFg },
                { "fw", this.CommandFw },
                { "pl", this.CommandPl },
                { "md", this.CommandMd },
                { "mpl", this.CommandMpl },
                { "fmpl", this.CommandFmpl },
                { "epl", this.CommandEpl },
                { "bgm", this.CommandBgm },
                { "se", this.CommandSe },
                { "pcm", this.CommandPcm },
                { "cam", this.CommandCam },
                { "draw", this.CommandRdraw },
                { "drawdef", this.CommandDrawdef },
                { "wipe", this.CommandRwipe },
                { "wipe2", this.CommandWipe2 },
                { "wipe3", this.CommandWipe3 },
                { "wipedef", this.CommandWipedef },
                { "raster", this.CommandRaster },
                { "particle", this.CommandParticle },
                { "select", this.CommandSelect },
                { "name", this.CommandName },
                { "str", this.CommandStr },
                { "strcmp", this.CommandStrcmp },
                { "auto", this.CommandAuto },
                { "title", this.CommandTitle },
                { "place", this.CommandPlace },
                { "eyecatch", this.CommandEyecatch },
                { "date", this.CommandDate },
                { "movie", this.CommandMovie },
                { "ptsel", this.CommandPtsel },
                { "end_of_kaisou", this.CommandEnd_of_kaisou },
                { "cgreg", this.CommandCgreg },
                { "end", this.CommandEnd },
                { "mapsel", this.CommandMapsel },
                { "particle2", this.CommandParticle2 },
                { "autocap", this.CommandAutocap },
                { "staffroll", this.CommandStaffroll },
                { "bench", this.CommandBench },
                { "time", this.CommandTime },
                { "event", this.CommandEvent },
                { "scene", this.CommandScene },
                { "fes", this.CommandFes },
                { "fesnc", this.CommandFesnc },
                { "fesjs", this.CommandFesjs },
                { "fessel", this.CommandFessel },
                { "baseimg", this.CommandBaseimg },
                { "cgflag", this.CommandCgflag },
                { "select2", this.CommandSelect2 },
                { "saveload", this.CommandSaveload },
                { "blur", this.CommandBlur },
                { "mosaic", this.CommandMosaic },
                { "rdraw", this.CommandRdraw },
                { "rwipe", this.CommandRwipe },
                { "rwipe2", this.CommandRwipe2 },
                { "get", this.CommandGet },
                { "view3d", this.CommandView3d },
                { "pg", this.CommandPg },
                { "cm", this.CommandCm },
                { "lt", this.CommandLt },
                { "mt", this.CommandMt },
                { "texture", this.CommandTexture },
                { "max", this.CommandMax },
                { "min", this.CommandMin },
                { "fog", this.CommandFog },
                { "view", this.CommandView },
                { "tonetbl", this.CommandTonetbl },
                { "rand", this.CommandRand},
                { "initialize_header", this.CommandInitialize_header },
                { "fess", this.CommandFess },
                { "mesdraw", this.CommandMesdraw },
                { "autoface", this.CommandAutoface },
                { "autosave", this.CommandAutosave },
                { "fex", this.CommandFex },
                { "getfbit", this.CommandGetfbit },
                { "setfbit", this.CommandSetfbit },
                { "clearfbit", this.CommandClearfbit },
                { "select2cp", this.CommandSelect2cp },
                { "view3dscale", this.CommandView3dscale },
                { "strn", this.CommandStrn },
                { "cache", this.CommandCache },
                { "jumpstop", this.CommandJumpstop },
                { "fselect", this.CommandFselect },
                { "particle3", this.CommandParticle3 },
                { "novel", this.CommandNovel },
                { "undo", this.CommandUndo },
                { "sysbtn", this.CommandSysbtn},
                { "week", this.CommandWeek },
                { "thumbnail", this.CommandThumbnail },
                { "skipstop", this.CommandSkipstop },
                { "autostop", this.CommandAutostop },
                { "forcemesdel", this.CommandForcemesdel },
                { "voiceoff", this.CommandVoiceoff },
                { "rwmos", this.CommandRwmos },
                { "rfmos", this.CommandRfmos },
                { "wbreak", this.CommandWbreak },
                { "call", this.CommandCall },
                { "return", this.CommandReturn },
                { "dic_reg", this.CommandDic_reg },
                { "auto_next", this.CommandAuto_next },
                { "log_clear", this.CommandLog_clear },
                { "dic_reset_apend", this.CommandDic_reset_apend },
                { "dbgstr", this.CommandDbgstr },
                { "debug", this.CommandDebug },
                { "fesds", this.CommandFesds },
                { "callmestag", this.CommandCallmestag },
                { "dic_check_update", this.CommandDic_check_update },
                { "js_call", this.CommandJs_call },
                { "js", this.CommandJs },
                { "jsjs", this.CommandJsjs },
                { "bs_clear", this.CommandBs_clear },
                { "rpflip", this.CommandRpflip },
                { "rcflip", this.CommandRcflip },
                { "drama", this.CommandDrama },
                { "scenetitle", this.CommandScenetitle },
                { "steam", this.CommandSteam },
                { "cancellabel", this.CommandCancellabel },
                { "emoinfo_getinfo", this.CommandEmoinfo_getinfo },
                { "emoinfo_getoffset", this.CommandEmoinfo_getoffset },
                { "rs", this.CommandRs },
                { "intmap", this.CommandIntMap },
                { "py", this.CommandLua },
                { "lua", this.CommandLua },
                { "mestips", this.CommandMestips }
            };
        }

        #region Graphic Command
        /// <summary>
        /// Forwards the whole parameter array unchanged to the graphic command queue, tagged with
        /// the Bg layer type; parsing, validation and the returned model all come from
        /// QueueCommand. The other layer handlers in this region differ only in the GraphicType
        /// they pass.
        /// </summary>
        public NovelCommandModel CommandBg()
        {
            return cs2Data.graphicCommand.QueueCommand(GraphicType.Bg, param);
        }

        public NovelCommandModel CommandCg()
        {
            return cs2Data.graphicCommand.QueueCommand(GraphicType.Cg, param);
        }

        public NovelCommandModel CommandEg()
        {
            return cs2Data.graphicCommand.QueueCommand(GraphicType.Eg, param);
        }

        public NovelCommandModel CommandFg()
        {
            return cs2Data.graphicCommand.QueueCommand(GraphicType.Fg, param);
        }

        public NovelCommandModel CommandFw()
        {
            return cs2Data.graphicCommand.QueueCommand(GraphicType.Fw, param);
        }

        /// <summary>
        /// Pl is the layer type that CommandGet later reads back through PlaneManager, which is
        /// also the only lookup there that can yield a VRAM position.
        /// </summary>
        public NovelCommandModel CommandPl()
        {
            return cs2Data.graphicCommand.QueueCommand(GraphicType.Pl, param);
        }

        public NovelCommandModel CommandEpl()
        {
            return cs2Data.graphicCommand.QueueCommand(GraphicType.Epl, param);
        }
        #endregion

        #region Command
        /// <summary>
        /// The flag changes when the action runs, not while the line is parsed, so it takes effect
        /// in script order; debug_off mirrors this with false.
        /// </summary>
        public NovelCommandModel CommandDebug_on()
        {
            var model = this.CreateModel();
            model.Action = () => cs2Data.DebugFlag = true;
            return model;
        }

        public NovelCommandModel CommandDebug_off()
        {
            var model = this.CreateModel();
            model.Action = () => cs2Data.DebugFlag = false;
            return model;
        }

        public NovelCommandModel CommandIf()
        {
            return null;
        }

        /// <summary>
        /// Loads another scene. With a scene argument the model is a Break from the moment it is
        /// built, and the name stays raw until the action runs, so a variable used as the name
        /// takes its value at execution time. Without an argument no action is stored at all; the
        /// model itself carries ModeChange and NothingScene.
        /// </summary>
        public NovelCommandModel CommandNext()
        {
            var model = this.CreateModel();
            string scene = null;
            if (paramLength >= 2)
            {
                scene = param[1];
            }
            if (scene != null)
            {
                model.WaitStatus.Set(WaitStatus.StatusType.Break);
                model.Action = () =>
                {
                    // During the LogRet flow the scripted name is discarded: logReturnCurrentIndex
                    // is advanced first and the scene of that route entry from routePathInfo is
                    // loaded instead. In every other flow the read information is incremented
                    // before loading, so it counts the scene being left.
                    var nextScene = this.GetStringParam(scene);
                    if (cs2Player.flowManager.GetCurrentFlow() == Cs2FlowManager.Flow.LogRet)
                    {
                        // ログ会話中
                        cs2Data.logReturnCurrentIndex++;
                        nextScene = cs2Data.routePathInfo.GetRoute(cs2Data.logReturnCurrentIndex).SceneName;
                    }
                    else
                    {
                        // インクリメント
                        this.NovelCommand.IncrementReadInformation();
                    }
                    // A failed load marks the currently playing model, not this one, with
                    // NothingScene and ModeChange and puts the global mode into Wait; a successful
                    // load leaves this model as a Break.
                    if (!this.NovelCommand.LoadScene(nextScene))
                    {
                        // ファイルがない
                        PlayingModel.ExitStatus.Set(ExitStatus.StatusType.NothingScene);
                        PlayingModel.WaitStatus.Set(WaitStatus.StatusType.ModeChange);
                        cs2Data.GlobalMode.Set(GlobalMode.StatusType.Wait);
                    }
                    else
                    {
                        // 強制ブレイク
                        model.WaitStatus.Set(WaitStatus.StatusType.Break);
                    }
                };
            }
            else
            {
                // No scene name: the same NothingScene exit is reported directly on this model and
                // nothing runs.
                model.WaitStatus.Set(WaitStatus.StatusType.ModeChange);
                model.ExitStatus.Set(ExitStatus.StatusType.NothingScene);
            }
            return model;
        }

        /// <summary>
        /// Hides the message window. With fade as parameter 1, parameter 2 is a time value
        /// defaulting to 30; it is divided by 60 into timeFadeWindow, so 30 gives 0.5, before the
        /// FrameOff flow is pushed. The fade form is marked ModeChange when built, whether or not
        /// the player turns out to be jumping. Without fade the window is hidden at once and no
        /// wait is set.
        /// </summary>
        public NovelCommandModel CommandFrameoff()
        {
            var model = this.CreateModel();
            this.GetTimeParam(2, out var waitNum, 30F);
            if (this.GetStringParam(1) == "fade")
            {
                model.Action = () =>
                {
                    // While jumping no flow is pushed; PreShow(false) is called instead, so the
                    // hidden state is recorded without the fade.
                    if (this.NovelCommand.IsPlayModeJump)
                    {
                        cs2Data.messageWindow.PreShow(false);
                    }
                    else
                    {
                        cs2Data.timeFadeWindow = waitNum / 60F;
                        cs2Player.flowManager.PushFlow(Cs2FlowManager.Flow.FrameOff);
                    }
                };
                model.WaitStatus.Set(WaitStatus.StatusType.ModeChange);
            }
            else
            {
                model.Action = () =>
                {
                    if (this.NovelCommand.IsPlayModeJump)
                    {
                        cs2Data.messageWindow.PreShow(false);
                    }
                    else
                    {
                        cs2Data.messageWindow.Show(false);
                    }
                };
            }
            return model;
        }

        /// <summary>
        /// Mirror of CommandFrameoff: shows the window, pushes FrameOn for the fade form with the
        /// same 30 to 0.5 scaling, and calls PreShow(true) while jumping.
        /// </summary>
        public NovelCommandModel CommandFrameon()
        {
            var model = this.CreateModel();
            this.GetTimeParam(2, out var waitNum, 30F);
            if (this.GetStringParam(1) == "fade")
            {
                model.Action = () =>
                {
                    if (this.NovelCommand.IsPlayModeJump)
                    {
                        cs2Data.messageWindow.PreShow(true);
                    }
                    else
                    {
                        cs2Data.timeFadeWindow = waitNum / 60F;
                        cs2Player.flowManager.PushFlow(Cs2FlowManager.Flow.FrameOn);
                    }
                };
                model.WaitStatus.Set(WaitStatus.StatusType.ModeChange);
            }
            else
            {
                model.Action = () =>
                {
                    if (this.NovelCommand.IsPlayModeJump)
                    {
                        cs2Data.messageWindow.PreShow(true);
                    }
                    else
                    {
                        cs2Data.messageWindow.Show(true);
                    }
                };
            }
            return model;
        }

        /// <summary>
        /// Sets the key-skip mode when the action runs. off and ctrl also clear cs2Player.preInput;
        /// any other value, a missing parameter included, selects On and leaves preInput as it was.
        /// </summary>
        public NovelCommandModel CommandKeyskip()
        {
            var model = this.CreateModel();
            var skipParam = this.GetStringParam(1);
            model.Action = () =>
            {
                switch (skipParam)
                {
                    case "off":
                        cs2Data.KeySkip = KeySkipStatus.Off;
                        cs2Player.preInput = false;
                        break;

                    case "ctrl":
                        cs2Data.KeySkip = KeySkipStatus.Control;
                        cs2Player.preInput = false;
                        break;

                    default:
                        cs2Data.KeySkip = KeySkipStatus.On;
                        break;
                }
            };
            return model;
        }

        /// <summary>
        /// Chooses the kind of wait from parameter 1. No parameter waits for effects; each word
        /// listed below selects a dedicated wait; any other text, such as a plain number, falls
        /// through to default and is read as a time from parameter 1 itself.
        /// </summary>
        public NovelCommandModel CommandWait()
        {
            var model = this.CreateModel();
            switch (this.GetStringParam(1))
            {
                case null:
                    model.WaitStatus.Set(WaitStatus.StatusType.Effect);
                    break;
                case "pt":
                    // Particle waits take their time from parameter 2 and pass it with the status.
                    this.GetTimeParam(2, out var waitPtNum);
                    model.WaitStatus.Set(WaitStatus.StatusType.Particle, waitPtNum);
                    break;
                case "se":
                    // se and pcm read an integer from parameter 2, -1 when absent, and hand it to
                    // the wait status as text through SetParam, with a time of 0.
                    var waitSeNum = this.GetIntParam(2, -1);
                    model.WaitStatus.Set(WaitStatus.StatusType.Se, 0F);
                    model.WaitStatus.SetParam(waitSeNum.ToString());
                    break;
                case "pcm":
                    var waitPcmNum = this.GetIntParam(2, -1);
                    model.WaitStatus.Set(WaitStatus.StatusType.Pcm, 0F);
                    model.WaitStatus.SetParam(waitPcmNum.ToString());
                    break;
                case "key":
                    model.WaitStatus.Set(WaitStatus.StatusType.Key);
                    break;
                case "anm3d":
                    model.WaitStatus.Set(WaitStatus.StatusType.Animation3D);
                    break;
                case "video":
                    // For video, the load and play forms set no wait at all while jumping, leaving
                    // an empty model; any other second word, or none, gives the plain Video wait.
                    switch (this.GetStringParam(2, ""))
                    {
                        case "load":
                            if (!this.NovelCommand.IsPlayModeJump)
                            {
                                model.WaitStatus.Set(WaitStatus.StatusType.VideoLoad);
                            }
                            break;
                        case "play":
                            if (!this.NovelCommand.IsPlayModeJump)
                            {
                                model.WaitStatus.Set(WaitStatus.StatusType.VideoPlay);
                            }
                            break;
                        default:
                            this.GetIntParam(2);
                            model.WaitStatus.Set(WaitStatus.StatusType.Video);
                            break;
                    }
                    break;
                case "mpl":
                    model.WaitStatus.Set(WaitStatus.StatusType.Mpl);
                    break;
                case "tag":
                    // Waits on a sound tag. Parameter 2 is the tag name, parameter 3 a time
                    // defaulting to 120 (2 × 60); the action stores it divided by 60, so the
                    // default becomes 2. The TagTick wait is set when the model is built.
                    var waitPcmTagName = this.GetStringParam(2);
                    this.GetTimeParam(3, out var waitPcmTagTime, 2F * 60F);
                    model.WaitStatus.Set(WaitStatus.StatusType.TagTick);
                    model.Action = () =>
                    {
                        // In Jump or LogReturn mode the playing model's wait status is cleared
                        // instead of arming the tag wait, and the stored tag name and time are
                        // left untouched.
                        if (cs2Data.GlobalMode.CheckStatus(GlobalMode.StatusType.Jump, GlobalMode.StatusType.LogReturn))
                        {
                            PlayingModel.WaitStatus.Clear();
                        }
                        else
                        {
                            cs2Data.waitPcmTagName = waitPcmTagName;
                            cs2Data.waitPcmTagTime = waitPcmTagTime / 60F;
                            // When a tag name is given and a soundTag table exists, FindTag's
                            // result replaces the stored time; it receives the scaled time as its
                            // second argument. An empty name keeps the plain scaled time.
                            if (!string.IsNullOrEmpty(waitPcmTagName) && cs2Data.soundTag != null)
                            {
                                cs2Data.waitPcmTagTime = cs2Data.soundTag.FindTag(cs2Data.waitPcmTagName, cs2Data.waitPcmTagTime);
                            }
                        }
                    };
                    break;
                default:
                    // Example: wait 30 reaches this branch and SetTime receives the time parsed
                    // from the text 30.
                    this.GetTimeParam(1, out var waitNum);
                    model.WaitStatus.SetTime(waitNum);
                    break;
            }
            return model;
        }

        public NovelCommandModel CommandMd()
        {
            return null;
        }

        /// <summary>
        /// Forwards the parameters to the graphic queue as Mpl, the type CommandGet reads through
        /// EmotePlaneManager; fmpl below does the same with Fmpl.
        /// </summary>
        public NovelCommandModel CommandMpl()
        {
            return cs2Data.graphicCommand.QueueCommand(GraphicType.Mpl, param);
        }

        public NovelCommandModel CommandFmpl()
        {
            return cs2Data.graphicCommand.QueueCommand(GraphicType.Fmpl, param);
        }

        /// <summary>
        /// Sound commands forward the whole parameter array to the sound queue tagged with their
        /// SoundType; se and pcm differ only in that tag, and cam returns to the graphic queue.
        /// </summary>
        public NovelCommandModel CommandBgm()
        {
            return cs2Data.soundCommand.QueueCommand(SoundType.Bgm, param);
        }

        public NovelCommandModel CommandSe()
        {
            return cs2Data.soundCommand.QueueCommand(SoundType.Se, param);
        }

        public NovelCommandModel CommandPcm()
        {
            return cs2Data.soundCommand.QueueCommand(SoundType.Pcm, param);
        }

        public NovelCommandModel CommandCam()
        {
            return cs2Data.graphicCommand.QueueCommand(GraphicType.Cam, param);
        }

        /// <summary>
        /// Starts an RDRAW motion unless the player is skipping. Parameter 1 is the frame count,
        /// falling back to nDrawDefTime as it stands when the line is parsed; the second Start
        /// argument is fixed at 45000. The table routes the name draw to CommandRdraw.
        /// </summary>
        public NovelCommandModel CommandDraw()
        {
            var model = this.CreateModel();
            var frame = this.GetIntParam(1, this.cs2Data.nDrawDefTime);
            var near = 45000F;
            model.Action = () =>
            {
                if (!cs2Player.GetSkipStatus())
                {
                    if (this.cs2Data.globalMotionManager.CreateMotion(GlobalMotionManager.MotionType.RDRAW, 0) is GlobalMotionRdraw motion)
                    {
                        motion.Start(frame, near);
                    }
                }
            };
            return model;
        }

        /// <summary>
        /// Stores the default time and plane for later draw commands when the action runs; a
        /// missing parameter becomes 0, so drawdef alone resets both. CommandRdraw reads
        /// nDrawDefTime inside its action, while CommandRwmos and CommandRfmos read it when their
        /// lines are parsed.
        /// </summary>
        public NovelCommandModel CommandDrawdef()
        {
            var model = this.CreateModel();
            var drawDefTime = this.GetIntParam(1, 0);
            var drawDefPlane = this.GetIntParam(2, 0);
            model.Action = () =>
            {
                cs2Data.nDrawDefTime = drawDefTime;
                cs2Data.nDrawDefPlane = drawDefPlane;
            };
            return model;
        }

        public NovelCommandModel CommandWipe()
        {
            return null;
        }

        public NovelCommandModel CommandWipe2()
        {
            return null;
        }

        public NovelCommandModel CommandWipe3()
        {
            return null;
        }

        /// <summary>
        /// Counterpart of CommandDrawdef for the wipe defaults; CommandRwipe falls back to
        /// nWipeDefTime at run time when its frame is negative.
        /// </summary>
        public NovelCommandModel CommandWipedef()
        {
            var model = this.CreateModel();
            var wipeDefTime = this.GetIntParam(1, 0);
            var wipeDefPlane = this.GetIntParam(2, 0);
            model.Action = () =>
            {
                cs2Data.nWipeDefTime = wipeDefTime;
                cs2Data.nWipeDefPlane = wipeDefPlane;
            };
            return model;
        }

        // Not Support
        public NovelCommandModel CommandRaster()
        {
            return null;
        }

        /// <summary>
        /// Controls particle slots. If parameter 1 gives a slot index, the mode word is parameter
        /// 2; if GetIntParam(1, -1) yields -1, the mode word is parameter 1. Example: particle 3
        /// alpha 128 gives index 3, mode alpha and lparam [alpha, 128]. Only stop works without an
        /// index; set, alpha and fade break out with a null result when index is -1, and an unknown
        /// mode also returns null.
        /// </summary>
        public NovelCommandModel CommandParticle()
        {
            NovelCommandModel retModel = null;

            var index = this.GetIntParam(1, -1);

            string mode;
            string[] lparam;
            if (index == -1)
            {
                mode = this.GetStringParam(1, "");
                // lparam keeps the mode word at position 0, so every mode reads its own values
                // from lparam[1] onward.
                lparam = new string[paramLength - 1];
                Array.Copy(param, 1, lparam, 0, param.Length - 1);
            }
            else
            {
                mode = this.GetStringParam(2, "");
                lparam = new string[paramLength - 2];
                Array.Copy(param, 2, lparam, 0, param.Length - 2);
            }

            switch (mode)
            {
                // stop<>
                case "stop":
                    {
                        retModel = this.CreateModel();
                        retModel.Action = () =>
                        {
                            // Without an index every particle is terminated; with one, only that
                            // slot.
                            if (index == -1)
                            {
                                cs2Data.globalMotionManager.TerminateParticle();
                            }
                            else
                            {
                                cs2Data.globalMotionManager.TerminateParticle(index);
                            }
                        };
                    }
                    break;
                // set<n,param0~param9>
                case "set":
                    if (index == -1) break;
                    retModel = this.CreateModel();
                    retModel.Action = () =>
                    {
                        // lsize excludes the mode word. Up to 32 values are resolved through
                        // GetParamInt with default 0, and the remaining slots of the 32-entry
                        // array are zero. Example: set with three values fills slots 0 to 2 and
                        // zeroes 3 to 31; with no values all 32 are zero.
                        var lsize = lparam.Length -1;
                        var paramList = new float[32];
                        if (lsize > 0)
                        {
                            for (var i = 0; i < lsize && i < 32; i++)
                            {
                                paramList[i] = SingletonClass<VariableData>.Instance.GetParamInt(0, lparam[1 + i]);
                            }
                            for (var i = lsize; i < 32; i++)
                            {
                                paramList[i] = 0F;
                            }
                        }
                        else
                        {
                            for (var i = 0; i < 32; i++)
                            {
                                paramList[i] = 0F;
                            }
                        }
                        // CreateMotion is asked for the slot, and ChangeParam is applied only when
                        // the result is a GlobalMotionParticle.
                        if (cs2Data.globalMotionManager.CreateMotion(GlobalMotionManager.MotionType.PARTICLE, index) is GlobalMotionParticle motion)
                        {
                            motion.ChangeParam(paramList);
                        }
                    };
                    break;
                // alpha<n,al>
                case "alpha":
                    if (index == -1) break;
                    retModel = this.CreateModel();
                    retModel.Action = () =>
                    {
                        var instVariable = SingletonClass<VariableData>.Instance;
                        // The alpha value is resolved at run time and narrowed to byte, which
                        // keeps its low eight bits, so 300 becomes 44. Only a motion already
                        // returned by GetMotion is changed; none is created.
                        var al = instVariable.GetParamInt(0, lparam[1]);
                        if (cs2Data.globalMotionManager.GetMotion(GlobalMotionManager.MotionType.PARTICLE, index) is GlobalMotionParticle motion)
                        {
                            motion.SetAlpha((byte)al);
                        }
                    };
                    break;
                // fade<n,wait,al,loop>
                case "fade":
                    if (index == -1) break;
                    retModel = this.CreateModel();
                    retModel.Action = () =>
                    {
                        // fade needs wait, alpha and loop after the mode word; with fewer entries
                        // the action does nothing. wait is divided by 60, so 30 gives 0.5, loop
                        // defaults to 255, and alpha and loop are narrowed to byte.
                        if (lparam.Length >= 4)
                        {
                            var instVariable = SingletonClass<VariableData>.Instance;
                            var wait = instVariable.GetParamInt(0, lparam[1]);
                            var al = instVariable.GetParamInt(0, lparam[2]);
                            var loop = instVariable.GetParamInt(255, lparam[3]);
                            if (cs2Data.globalMotionManager.GetMotion(GlobalMotionManager.MotionType.PARTICLE, index) is GlobalMotionParticle motion)
                            {
                                motion.FadeAlpha(wait / 60F, (byte)al, (byte)loop);
                            }
                        }
                    };
                    break;
            }

            return retModel;
        }

        public NovelCommandModel CommandSelect()
        {
            return null;
        }

        public NovelCommandModel CommandName()
        {
            return null;
        }

        /// <summary>
        /// Stores parameter 2 as parsed, without run-time resolution, into the string variable
        /// numbered by parameter 1 (0 if absent) when the action runs.
        /// </summary>
        public NovelCommandModel CommandStr()
        {
            var model = this.CreateModel();
            var no = this.GetIntParam(1, 0);
            var str = this.GetStringParam(2);
            model.Action = () => SingletonClass<GlobalData>.Instance.stringVariable.SetVariable(no, str);
            return model;
        }

        /// <summary>
        /// Compares two strings and writes the result to an integer variable. The target slot is
        /// parsed now, and -1 makes the handler return null; the two operands are taken from
        /// param[2] and param[3] as raw text and resolved only inside the action.
        /// </summary>
        public NovelCommandModel CommandStrcmp()
        {
            var resultNo = this.GetIntParam(1, -1);
            if (resultNo == -1) return null;
            var str1 = param[2];
            var str2 = param[3];
            var model = this.CreateModel();
            model.Action = () =>
            {
                var value1 = this.GetStringParam(str1);
                var value2 = this.GetStringParam(str2);
                // string.Compare here is culture-aware and yields a negative, zero or positive
                // number, so the stored value is meaningful only by its sign.
                var result = string.Compare(value1, value2);
                SingletonClass<VariableData>.Instance.Data.IntVariable[resultNo] = result;
            };
            return model;
        }

        /// <summary>
        /// Configures forced auto mode. Only the word on enables it; off, any other word or none
        /// disables. Defaults: base speed 15, per-character speed 5, scroll -1 and key 1, where any
        /// non-zero key value enables the key.
        /// </summary>
        public NovelCommandModel CommandAuto()
        {
            var model = this.CreateModel();
            var enable = false;
            if (this.GetStringParam(1) == "on")
            {
                enable = true;
            }
            var baseSpeed = this.GetIntParam(2, 15);
            var charSpeed = this.GetIntParam(3, 5);
            var scroll= this.GetIntParam(4, -1);
            var autoKey = this.GetIntParam(5, 1);
            model.Action = () =>
            {
                // The auto-mode time for the message currently shown is recalculated before the
                // new settings are stored.
                cs2Player.CalcAutoModeTime(cs2Data.messageWindow.currentMessage.Length, true);
                cs2Data.forceAutoState.Enable = enable;
                cs2Data.forceAutoState.SpeedBase = baseSpeed;
                cs2Data.forceAutoState.SpeedOneChar = charSpeed;
                cs2Data.forceAutoState.TextScrollSpeed = scroll;
                cs2Data.forceAutoState.EnableKey = autoKey != 0;
                // A scroll value is applied only when enabling with a scroll other than -1; in
                // every other case the configured MessageScrollSpeed is restored, so turning auto
                // off also undoes an earlier forced scroll.
                if (enable && scroll != -1)
                {
                    cs2Data.messageWindow.SetScrollSpeed(scroll);
                }
                else
                {
                    cs2Data.messageWindow.SetScrollSpeed(SingletonClass<ConfigData>.Instance.Text.MessageScrollSpeed);
                }
            };
            return model;
        }

        /// <summary>
        /// The model is a Break from the start; the action pushes the Sleep flow and then calls
        /// Quit, the same pair CommandEnd_of_kaisou uses when playModeKaisou is set.
        /// </summary>
        public NovelCommandModel CommandTitle()
        {
            var model =this.CreateModel();
            model.WaitStatus.Set(WaitStatus.StatusType.Break);
            model.Action = () =>
            {
                cs2Player.flowManager.PushFlow(Cs2FlowManager.Flow.Sleep);
                cs2Player.Quit();
            };
            return model;
        }

        // Not Support
        public NovelCommandModel CommandPlace()
        {
            return null;
        }

        // Not Support
        public NovelCommandModel CommandEyecatch()
        {
            return null;
        }

        // Not Support
        public NovelCommandModel CommandDate()
        {
            return null;
        }

        /// <summary>
        /// Parameter 1 is kept raw and parameter 2 is a cancel flag defaulting to 1. Inside the
        /// action the name is resolved and, outside jump mode, passed through
        /// LocalizePathManager.ConvertFileName before the Movie flow is pushed.
        /// </summary>
        public NovelCommandModel CommandMovie()
        {
            var movieFile = param[1];
            var cancelFlag = this.GetIntParam(2, 1);
            var model = this.CreateModel();
            model.Action = () =>
            {
                movieFile = this.GetStringParam(movieFile);
                if (!this.NovelCommand.IsPlayModeJump)
                {
                    cs2Data.playMovieFileName = SingletonClass<LocalizePathManager>.Instance.ConvertFileName(movieFile);
                    cs2Data.playMovieCancelFlag = cancelFlag;
                    cs2Player.flowManager.PushFlow(Cs2FlowManager.Flow.Movie);
                    // The script waits while the movie plays; nothing is pushed while jumping.
                    model.WaitStatus.Set(WaitStatus.StatusType.Break);
                }
            };
            return model;
        }

        public NovelCommandModel CommandPtsel()
        {
            return null;
        }

        /// <summary>
        /// Either records a flag or ends playback. The offset start is read from the config's
        /// flagSceneMode when the line is parsed, while the index argument is resolved when the
        /// action runs.
        /// </summary>
        public NovelCommandModel CommandEnd_of_kaisou()
        {
            var model = this.CreateModel();
            int start = SingletonClass<ConfigData>.Instance.SystemSetting.flagSceneMode;
            string varIndex = "";
            if (param.Length >= 2)
            {
                varIndex = param[1];
            }
            model.Action = () =>
            {
                // Outside playModeKaisou an index other than -1 sets IntVariable[index + start] to
                // 1: with start 100 and index 3, variable 103 becomes 1.
                var index = this.GetIntParam(varIndex, -1);
                if (!cs2Data.playModeKaisou)
                {
                    if (index != -1)
                    {
                        // 回想中ではなかったら…値セット
                        SingletonClass<VariableData>.Instance.Data.IntVariable[index + start] = 1;
                    }
                }
                else
                {
                    // In playModeKaisou nothing is recorded; Sleep is pushed, the player quits,
                    // and the Break is set on the model only now, at run time.
                    cs2Player.flowManager.PushFlow(Cs2FlowManager.Flow.Sleep);
                    cs2Player.Quit();
                    model.WaitStatus.Set(WaitStatus.StatusType.Break);
                }
            };
            return model;
        }

        /// <summary>
        /// Registers the file named by parameter 1 in imageRegistTable when the action runs; cgflag
        /// does the same for a pattern through RegistPattern.
        /// </summary>
        public NovelCommandModel CommandCgreg()
        {
            var model = this.CreateModel();
            var file = this.GetStringParam(1);
            model.Action = () => cs2Data.imageRegistTable.RegistFile(file);
            return model;
        }

        // Not Support
        public NovelCommandModel CommandEnd()
        {
            return null;
        }

        // Not Support
        public NovelCommandModel CommandMapsel()
        {
            return null;
        }

        /// <summary>
        /// Parses index, mode and lparam exactly as CommandParticle does, and adds a default branch
        /// that starts a new particle when parameter 2 is not one of the mode words.
        /// </summary>
        public NovelCommandModel CommandParticle2()
        {
            NovelCommandModel retModel = null;

            var index = this.GetIntParam(1, -1);

            string mode;
            string[] lparam;
            if (index == -1)
            {
                mode = this.GetStringParam(1, "");
                lparam = new string[paramLength - 1];
                Array.Copy(param, 1, lparam, 0, param.Length - 1);
            }
            else
            {
                mode = this.GetStringParam(2, "");
                lparam = new string[paramLength - 2];
                Array.Copy(param, 2, lparam, 0, param.Length - 2);
            }

            switch (mode)
            {
                // stop<>
                case "stop":
                    {
                        retModel = this.CreateModel();
                        retModel.Action = () =>
                        {
                            if (index == -1)
                            {
                                cs2Data.globalMotionManager.TerminateParticle();
                            }
                            else
                            {
                                cs2Data.globalMotionManager.TerminateParticle(index);
                            }
                        };
                    }
                    break;
                // set<n,param0~param9>
                case "set":
                    if (index == -1) break;
                    retModel = this.CreateModel();
                    retModel.Action = () =>
                    {
                        var lsize = lparam.Length - 1;
                        var paramList = new float[32];
                        if (lsize > 0)
                        {
                            for (var i = 0; i < lsize && i < 32; i++)
                            {
                                paramList[i] = SingletonClass<VariableData>.Instance.GetParamInt(0, lparam[1 + i]);
                            }
                            for (var i = lsize; i < 32; i++)
                            {
                                paramList[i] = 0F;
                            }
                        }
                        else
                        {
                            for (var i = 0; i < 32; i++)
                            {
                                paramList[i] = 0F;
                            }
                        }
                        if (cs2Data.globalMotionManager.CreateMotion(GlobalMotionManager.MotionType.PARTICLE, index) is GlobalMotionParticle motion)
                        {
                            motion.ChangeParam(paramList);
                        }
                    };
                    break;
                // alpha<n,al>
                case "alpha":
                    if (index == -1) break;
                    retModel = this.CreateModel();
                    retModel.Action = () =>
                    {
                        var instVariable = SingletonClass<VariableData>.Instance;
                        var al = instVariable.GetParamInt(0, lparam[1]);
                        if (cs2Data.globalMotionManager.GetMotion(GlobalMotionManager.MotionType.PARTICLE, index) is GlobalMotionParticle motion)
                        {
                            motion.SetAlpha((byte)al);
                        }
                    };
                    break;
                // fade<n,wait,al,loop>
                case "fade":
                    if (index == -1) break;
                    retModel = this.CreateModel();
                    retModel.Action = () =>
                    {
                        if (lparam.Length >= 4)
                        {
                            var instVariable = SingletonClass<VariableData>.Instance;
                            var wait = instVariable.GetParamInt(0, lparam[1]);
                            var al = instVariable.GetParamInt(0, lparam[2]);
                            var loop = instVariable.GetParamInt(255, lparam[3]);
                            if (cs2Data.globalMotionManager.GetMotion(GlobalMotionManager.MotionType.PARTICLE, index) is GlobalMotionParticle motion)
                            {
                                motion.FadeAlpha(wait / 60F, (byte)al, (byte)loop);
                            }
                        }
                    };
                    break;
                // <n,file,hX,hY,param0~param9>
                default:
                    // In this branch the word read as the mode is really the file name, so lparam
                    // is [file, tag, x, y, values...]. Without an index nothing is created and
                    // null is returned.
                    if (index != -1)
                    {
                        retModel = this.CreateModel();
                        retModel.Action = () =>
                        {
                            // At least five entries are required, so a start line needs at least
                            // one value after x and y. The slot is terminated before the new
                            // motion is created, so starting an occupied slot replaces what was
                            // there.
                            if (lparam.Length >= 5)
                            {
                                cs2Data.globalMotionManager.TerminateParticle(index);
                                var instParam = SingletonClass<GlobalData>.Instance.stringVariable;
                                var instVariable = SingletonClass<VariableData>.Instance;
                                // File and tag pass through the string variables' Convert, while
                                // x, y and the values are resolved as integers with default 0.
                                var fileName = instParam.Convert(lparam[0]);
                                var tagName = instParam.Convert(lparam[1]);
                                var posX = instVariable.GetParamInt(0, lparam[2]);
                                var posY = instVariable.GetParamInt(0, lparam[3]);
                                var lsize = lparam.Length - 4;
                                var paramList = new float[32];
                                if (lsize > 0)
                                {
                                    for (var i = 0; i < lsize && i < 32; i++)
                                    {
                                        paramList[i] = instVariable.GetParamInt(0, lparam[4 + i]);
                                    }
                                    for (var i = lsize; i < 32; i++)
                                    {
                                        paramList[i] = 0F;
                                    }
                                }
                                else
                                {
                                    for (var i = 0; i < 32; i++)
                                    {
                                        paramList[i] = 0F;
                                    }
                                }

                                // Emit is passed as -1 here; if Start reports failure the freshly
                                // created slot is terminated again, so a bad file leaves the slot
                                // empty.
                                if (cs2Data.globalMotionManager.CreateMotion(GlobalMotionManager.MotionType.PARTICLE, index) is GlobalMotionParticle motion)
                                {
                                    if (!motion.Start(fileName, tagName, posX, posY, -1, paramList))
                                    {
                                        cs2Data.globalMotionManager.TerminateParticle(index);
                                    }
                                }
                            }
                        };
                    }
                    break;
            }

            return retModel;
        }

        // Not Support
        public NovelCommandModel CommandAutocap()
        {
            return null;
        }

        // Not Support
        public NovelCommandModel CommandStaffroll()
        {
            return null;
        }

        // Not Support
        public NovelCommandModel CommandBench()
        {
            return null;
        }

        public NovelCommandModel CommandTime()
        {
            return null;
        }

        // Not Support
        public NovelCommandModel CommandEvent()
        {
            return null;
        }

        // Not Support
        public NovelCommandModel CommandScene()
        {
            return null;
        }

        /// <summary>
        /// Starts a script flow. Parameter 1 is the script name; parameters from 2 are kept raw in
        /// 16 slots and resolved at run time, where a slot without a parameter becomes 0. The model
        /// carries JumpStop, and in the LogRet flow the action does nothing.
        /// </summary>
        public NovelCommandModel CommandFes()
        {
            var model =this.CreateModel();
            var fesScript = this.GetStringParam(1);
            var prmstr = new string[16];
            for(var i = 0; i < paramLength - 2; i++)
            {
                prmstr[i] = param[2 + i];
            }
            model.WaitStatus.Set(WaitStatus.StatusType.JumpStop);
            model.Action = () =>
            {
                if(cs2Player.flowManager.GetCurrentFlow() != Cs2FlowManager.Flow.LogRet)
                {
                    var prm = new int[16];
                    for(var i = 0; i < 16; i++)
                    {
                        if(prmstr[i] != null)
                        {
                            prm[i] = SingletonClass<VariableData>.Instance.GetParamInt(0, prmstr[i]);
                        }
                        else
                        {
                            prm[i] = 0;
                        }
                    }
                    cs2Data.playFesFileName = fesScript;
                    // SetInitParam is applied only when the pushed flow is a Cs2FlowFeScript;
                    // playFesFileName is set before the push so the flow can read it.
                    if (cs2Player.flowManager.PushFlow(Cs2FlowManager.Flow.FeScript) is Cs2FlowFeScript flow)
                    {
                        flow.SetInitParam(prm);
                    }
                }
            };
            return model;
        }

        /// <summary>
        /// Identical to CommandFes, including the JumpStop wait and the LogRet check, except that
        /// the FeScriptNoClear flow is pushed.
        /// </summary>
        public NovelCommandModel CommandFesnc()
        {
            var model = this.CreateModel();
            var fesScript = this.GetStringParam(1);
            var prmstr = new string[16];
            for (var i = 0; i < paramLength - 2; i++)
            {
                prmstr[i] = param[2 + i];
            }
            model.WaitStatus.Set(WaitStatus.StatusType.JumpStop);
            model.Action = () =>
            {
                if (cs2Player.flowManager.GetCurrentFlow() != Cs2FlowManager.Flow.LogRet)
                {
                    var prm = new int[16];
                    for (var i = 0; i < 16; i++)
                    {
                        if (prmstr[i] != null)
                        {
                            prm[i] = SingletonClass<VariableData>.Instance.GetParamInt(0, prmstr[i]);
                        }
                        else
                        {
                            prm[i] = 0;
                        }
                    }
                    cs2Data.playFesFileName = fesScript;
                    if (cs2Player.flowManager.PushFlow(Cs2FlowManager.Flow.FeScriptNoClear) is Cs2FlowFeScript flow)
                    {
                        flow.SetInitParam(prm);
                    }
                }
            };
            return model;
        }

        /// <summary>
        /// Variant of CommandFes without the JumpStop wait: it is skipped while jumping rather than
        /// during log return, and the model becomes a Break only when the flow is actually pushed.
        /// </summary>
        public NovelCommandModel CommandFesjs()
        {
            var model = this.CreateModel();
            var fesScript = this.GetStringParam(1);
            var prmstr = new string[16];
            for (var i = 0; i < paramLength - 2; i++)
            {
                prmstr[i] = param[2 + i];
            }
            model.Action = () =>
            {
                if (!this.NovelCommand.IsPlayModeJump)
                {
                    var prm = new int[16];
                    for (var i = 0; i < 16; i++)
                    {
                        if (prmstr[i] != null)
                        {
                            prm[i] = SingletonClass<VariableData>.Instance.GetParamInt(0, prmstr[i]);
                        }
                        else
                        {
                            prm[i] = 0;
                        }
                    }
                    cs2Data.playFesFileName = fesScript;
                    if (cs2Player.flowManager.PushFlow(Cs2FlowManager.Flow.FeScript) is Cs2FlowFeScript flow)
                    {
                        flow.SetInitParam(prm);
                    }
                    model.WaitStatus.Set(WaitStatus.StatusType.Break);
                }
            };
            return model;
        }

        /// <summary>
        /// Like CommandFes but pushes FeScriptSelect and first resets beforeSelInfo to -1/-1, the
        /// same reset that CommandFselect and CommandBs_clear perform.
        /// </summary>
        public NovelCommandModel CommandFessel()
        {
            var model = this.CreateModel();
            var fesScript = this.GetStringParam(1);
            var prmstr = new string[16];
            for (var i = 0; i < paramLength - 2; i++)
            {
                prmstr[i] = param[2 + i];
            }
            model.WaitStatus.Set(WaitStatus.StatusType.JumpStop);
            model.Action = () =>
            {
                if (cs2Player.flowManager.GetCurrentFlow() != Cs2FlowManager.Flow.LogRet)
                {
                    cs2Data.beforeSelInfo.Index = -1;
                    cs2Data.beforeSelInfo.Step = -1;
                    var prm = new int[16];
                    for (var i = 0; i < 16; i++)
                    {
                        if (prmstr[i] != null)
                        {
                            prm[i] = SingletonClass<VariableData>.Instance.GetParamInt(0, prmstr[i]);
                        }
                        else
                        {
                            prm[i] = 0;
                        }
                    }
                    cs2Data.playFesFileName = fesScript;
                    if (cs2Player.flowManager.PushFlow(Cs2FlowManager.Flow.FeScriptSelect) is Cs2FlowFeScript flow)
                    {
                        flow.SetInitParam(prm);
                    }
                }
            };
            return model;
        }

        /// <summary>
        /// Any second parameter, whatever its value, creates the base image, so baseimg 0 creates
        /// it too; only a line without parameters destroys it.
        /// </summary>
        public NovelCommandModel CommandBaseimg()
        {
            var model = this.CreateModel();
            var on = false;
            if (paramLength >= 2)
            {
                on = true;
            }
            model.Action = () =>
            {
                if (on)
                {
                    SingletonClass<GlobalData>.Instance.baseImage.Create();
                }
                else
                {
                    SingletonClass<GlobalData>.Instance.baseImage.Destroy();
                }
            };
            return model;
        }

        public NovelCommandModel CommandCgflag()
        {
            var model = this.CreateModel();
            var tag = this.GetStringParam(1);
            model.Action = () => cs2Data.imageRegistTable.RegistPattern(tag);
            return model;
        }

        // Not Support
        public NovelCommandModel CommandSelect2()
        {
            return null;
        }

        // Not Support
        public NovelCommandModel CommandSaveload()
        {
            return null;
        }

        // Not Support
        public NovelCommandModel CommandBlur()
        {
            return null;
        }

        // Not Support
        public NovelCommandModel CommandMosaic()
        {
            return null;
        }

        /// <summary>
        /// Starts an RDRAW motion. Frame defaults to -1 and is replaced inside the action by
        /// nDrawDefTime, so a drawdef that ran earlier applies; near defaults to 45000. Nothing
        /// starts while skipping or while isExecOneshot returns true.
        /// </summary>
        public NovelCommandModel CommandRdraw()
        {
            var model = this.CreateModel();
            var frame = this.GetIntParam(1, -1);
            var near = this.GetIntParam(2, 45000);
            model.Action = () =>
            {
                if (frame < 0)
                {
                    frame = cs2Data.nDrawDefTime;
                }
                if (!cs2Player.GetSkipStatus())
                {
                    var instManager = cs2Data.globalMotionManager;
                    if (!instManager.isExecOneshot())
                    {
                        if (instManager.CreateMotion(GlobalMotionManager.MotionType.RDRAW, 0) is GlobalMotionRdraw motion)
                        {
                            motion.Start(frame, near);
                        }
                    }
                }
            };
            return model;
        }

        /// <summary>
        /// Like CommandRdraw for RWIPE, with a mask name from parameter 1 (empty by default) and
        /// frame and near moved to parameters 2 and 3. A negative frame becomes nWipeDefTime at run
        /// time. A near below 5000 is replaced by 45000 when the line is parsed: rwipe m 20 100
        /// uses 45000.
        /// </summary>
        public NovelCommandModel CommandRwipe()
        {
            var model = this.CreateModel();
            var mask = this.GetStringParam(1, "");
            var frame = this.GetIntParam(2, -1);
            var near = this.GetIntParam(3, 45000);
            if (near < 5000F)
            {
                near = 45000;
            }
            model.Action = () =>
            {
                if (frame < 0)
                {
                    frame = cs2Data.nWipeDefTime;
                }
                if (!cs2Player.GetSkipStatus())
                {
                    var instManager = cs2Data.globalMotionManager;
                    if (!instManager.isExecOneshot())
                    {
                        if (instManager.CreateMotion(GlobalMotionManager.MotionType.RWIPE, 0) is GlobalMotionRwipe motion)
                        {
                            motion.Start(frame, near, mask);
                        }
                    }
                }
            };
            return model;
        }

        /// <summary>
        /// rwipe2 takes exactly the same parameters as rwipe and builds the same model.
        /// </summary>
        public NovelCommandModel CommandRwipe2()
        {
            return this.CommandRwipe();
        }

        /// <summary>
        /// Reads a transform value of a layer into integer variables: get layer bank item
        /// target.... At least four parameters are required or null is returned. A layer name that
        /// is not listed leaves the type at Bg. Target variable numbers are parsed now, while the
        /// bank is resolved when the action runs.
        /// </summary>
        public NovelCommandModel CommandGet()
        {
            if (paramLength < 4) return null;

            GraphicType graphicType = GraphicType.Bg;
            string s_layer = param[1];
            switch (s_layer)
            {
                case "bg": graphicType = GraphicType.Bg; break;
                case "cg": graphicType = GraphicType.Cg; break;
                case "eg": graphicType = GraphicType.Eg; break;
                case "fg": graphicType = GraphicType.Fg; break;
                case "pl": graphicType = GraphicType.Pl; break;
                case "mpl": graphicType = GraphicType.Mpl; break;
            }

            string s_bank = param[2];
            string status = param[3];

            int[] results = new int[paramLength - 4];
            for (int i = 0; i < paramLength - 4; i++)
            {
                results[i] = GetIntParam(i + 4, -1);
            }

            var model = CreateModel();
            model.Action = () =>
            {
                CommonVisualStatus cvs = null;
                Vector2Int vizPos = Vector2Int.zero;

                int bank = GetIntParam(s_bank, 0);
                // Each layer type is looked up through its own KeyManager by bank; when no key or
                // object exists, cvs stays null and the targets receive zeros.
                switch (graphicType)
                {
                    case GraphicType.Bg:
                    case GraphicType.Cg:
                    case GraphicType.Eg:
                    case GraphicType.Fg:
                        {
                            var key = KeyManager<GraphicManager, CsGraphic>.Instance.GetKeyString(graphicType,bank);
                            if (!string.IsNullOrEmpty(key))
                            {
                                var instGraphic = KeyManager<GraphicManager, CsGraphic>.Instance[key];
                                if (instGraphic != null)
                                {
                                    cvs = instGraphic.Status;
                                }
                            }
                        }
                        break;
                    case GraphicType.Pl:
                        {
                            var key = KeyManager<PlaneManager, CsPlaneBase>.Instance.GetKeyString(bank);
                            if (!string.IsNullOrEmpty(key))
                            {
                                var csPlaneBase = KeyManager<PlaneManager, CsPlaneBase>.Instance[key];
                                if (csPlaneBase!=null)
                                {
                                    cvs = csPlaneBase.Status;
                                    if (csPlaneBase is CsPlane csPlane)
                                    {
                                        vizPos = csPlane.VramRect.position;
                                    }
                                }
                            }
                        }
                        break;
                    case GraphicType.Mpl:
                        {
                            var key = KeyManager<EmotePlaneManager, CsEmotePlane>.Instance.GetKeyString(bank);
                            if (!string.IsNullOrEmpty(key))
                            {
                                var instEmote = KeyManager<EmotePlaneManager, CsEmotePlane>.Instance[key];
                                if (instEmote != null)
                                {
                                    cvs = instEmote.Status;
                                }
                            }
                        }
                        break;
                }

                // v3 starts at zero, so an unknown item name, or a missing object, writes zeros
                // rather than leaving the targets untouched.
                Vector3 v3 = Vector3.zero;
                if (cvs != null)
                {
                    switch (status)
                    {
                        case "base":
                            v3 = cvs.Anchor;
                            break;

                        case "pos":
                            v3 = cvs.Position;
                            break;

                        case "rot":
                            v3 = cvs.Rotate;
                            break;

                        case "scale":
                            v3 = cvs.Scale;
                            break;

                        // shift and vram are divided by ScreenMag; with ScreenMag 2, a VRAM x of
                        // 640 is stored as 320. Only CsPlane objects set vizPos, so vram yields
                        // zero for every other layer.
                        case "shift":
                            v3 = cvs.Shift;
                            v3.x /= SingletonClass<ConfigData>.Instance.SystemSetting.ScreenMag;
                            v3.y /= SingletonClass<ConfigData>.Instance.SystemSetting.ScreenMag;
                            break;

                        case "vram":
                            v3.x = vizPos.x;
                            v3.y = vizPos.y;
                            v3.x /= SingletonClass<ConfigData>.Instance.SystemSetting.ScreenMag;
                            v3.y /= SingletonClass<ConfigData>.Instance.SystemSetting.ScreenMag;
                            break;
                    }
                }

                // 保存
                var instIntValue = SingletonClass<VariableData>.Instance.Data.IntVariable;
                // Up to three targets receive x, y and z, each truncated toward zero by the int
                // cast; target numbers beyond the third are ignored.
                if (results.Length > 0)
                {
                    instIntValue[results[0]] = (int)v3.x;
                }
                if (results.Length > 1)
                {
                    instIntValue[results[1]] = (int)v3.y;
                }
                if (results.Length > 2)
                {
                    instIntValue[results[2]] = (int)v3.z;
                }
            };
            return model;
        }

        // Not Support
        public NovelCommandModel CommandView3d()
        {
            return null;
        }

        // Not Support
        public NovelCommandModel CommandPg()
        {
            return null;
        }

        // Not Support
        public NovelCommandModel CommandCm()
        {
            return null;
        }

        // Not Support
        public NovelCommandModel CommandLt()
        {
            return null;
        }

        // Not Support
        public NovelCommandModel CommandMt()
        {
            return null;
        }

        // Not Support
        public NovelCommandModel CommandTexture()
        {
            return null;
        }

        /// <summary>
        /// Writes the position of the largest value, not the value itself. Positions count from 0
        /// over parameters 2 onward, and the strict comparison keeps the first of equal values: max
        /// 5 3 9 9 stores 1 into variable 5. Fewer than three parameters or a negative slot returns
        /// null.
        /// </summary>
        public NovelCommandModel CommandMax()
        {
            if (paramLength < 3) return null;

            var index = this.GetIntParam(1, -1);
            if (index < 0) return null;

            var prmstr = new string[paramLength - 2];
            for (var i = 0; i < paramLength - 2; i++)
            {
                prmstr[i] = param[2 + i];
            }
            var model = this.CreateModel();
            model.Action = () =>
            {
                var maxValue = int.MinValue;
                var maxIndex = 0;
                for (var i = 0; i < prmstr.Length; i++)
                {
                    var value = SingletonClass<VariableData>.Instance.GetParamInt(0, prmstr[i]);
                    if (maxValue < value)
                    {
                        maxValue = value;
                        maxIndex = i;
                    }
                }
                SingletonClass<VariableData>.Instance.Data.IntVariable[index] = maxIndex;
            };
            return model;
        }

        /// <summary>
        /// Mirror of CommandMax for the smallest value; min 5 4 2 2 stores 1, again keeping the
        /// first of equal values.
        /// </summary>
        public NovelCommandModel CommandMin()
        {
            if (paramLength < 3) return null;

            var index = this.GetIntParam(1, -1);
            if (index < 0) return null;

            var prmstr = new string[paramLength - 2];
            for (var i = 0; i < paramLength - 2; i++)
            {
                prmstr[i] = param[2 + i];
            }
            var model = this.CreateModel();
            model.Action = () =>
            {
                var minValue = int.MaxValue;
                var minIndex = 0;
                for (var i = 0; i < prmstr.Length; i++)
                {
                    var value = SingletonClass<VariableData>.Instance.GetParamInt(0, prmstr[i]);
                    if (minValue > value)
                    {
                        minValue = value;
                        minIndex = i;
                    }
                }
                SingletonClass<VariableData>.Instance.Data.IntVariable[index] = minIndex;
            };
            return model;
        }

        // Not Support
        public NovelCommandModel CommandFog()
        {
            return null;
        }

        /// <summary>
        /// Parameter 1 defaults to 1, and any non-zero value lets the window change; parameter 2
        /// names the window set, default if absent. The set name is stored even while jumping, but
        /// ChangeWindow runs only outside jump mode.
        /// </summary>
        public NovelCommandModel CommandView()
        {
            var model = this.CreateModel();
            var fadeoff = this.GetIntParam(1, 1) != 0;
            var setname = this.GetStringParam(2, "default");
            model.Action = () =>
            {
                cs2Data.wndInfo.SetCurrentSetName(setname);
                if (!this.NovelCommand.IsPlayModeJump)
                {
                    if (fadeoff)
                    {
                        cs2Data.messageWindow.ChangeWindow(cs2Player.GetCurrentMode(cs2Data));
                    }
                }
            };
            return model;
        }

        /// <summary>
        /// Parameter 1 is lowercased, so On and ON count as on. Other text is read as a number, 1
        /// when absent, where zero disables: tonetbl 0 turns the table off and tonetbl alone turns
        /// it on.
        /// </summary>
        public NovelCommandModel CommandTonetbl()
        {
            var model = this.CreateModel();
            var tmpStr = this.GetStringParam(1, "").ToLower();
            var enable = true;
            if (tmpStr == "on")
            {
                enable = true;
            }
            else if (tmpStr == "off")
            {
                enable = false;
            }
            else
            {
                var tmpNum = this.GetIntParam(1, 1);
                enable = tmpNum == 0 ? false : true;
            }
            model.Action = () => cs2Data.enableToneTable = enable;
            return model;
        }

        /// <summary>
        /// Stores a random integer from min to max inclusive. UnityEngine.Random.Range with int
        /// arguments excludes its upper bound, hence max + 1; the default max of int.MaxValue - 1
        /// keeps that sum in range. Example: rand 4 1 6 puts a value from 1 to 6 into variable 4.
        /// </summary>
        public NovelCommandModel CommandRand()
        {
            if (paramLength < 3) return null;

            var index = this.GetIntParam(1, -1);
            if (index < 0) return null;

            var min = this.GetIntParam(2, int.MinValue);
            var max = this.GetIntParam(3, int.MaxValue - 1);
            var model = this.CreateModel();
            model.Action = () =>
            {
                SingletonClass<VariableData>.Instance.Data.IntVariable[index] = UnityEngine.Random.Range(min, max + 1);
            };
            return model;
        }

        /// <summary>
        /// Skipped in the LogRet and Jump flows; otherwise the player records its init info first
        /// and the global data is saved afterwards, so the save includes it.
        /// </summary>
        public NovelCommandModel CommandInitialize_header()
        {
            var model = this.CreateModel();
            model.Action = () =>
            {
                var flow = cs2Player.flowManager.GetCurrentFlow();
                if (flow != Cs2FlowManager.Flow.LogRet && flow != Cs2FlowManager.Flow.Jump)
                {
                    cs2Player.AddInitInfo();
                    ModuleDalraDor2.DalraDor2.SaveGlobalData();
                }
            };
            return model;
        }

        // Not Support
        public NovelCommandModel CommandFess()
        {
            return null;
        }

        /// <summary>
        /// Same on, off or number parsing as CommandTonetbl, applied to cs2Data.mesDraw.
        /// </summary>
        public NovelCommandModel CommandMesdraw()
        {
            var model = this.CreateModel();
            var tmpStr = this.GetStringParam(1, "").ToLower();
            var enable = true;
            if (tmpStr == "on")
            {
                enable = true;
            }
            else if (tmpStr == "off")
            {
                enable = false;
            }
            else
            {
                var tmpNum = this.GetIntParam(1, 1);
                enable = tmpNum == 0 ? false : true;
            }
            model.Action = () =>  cs2Data.mesDraw = enable;
            return model;
        }

        /// <summary>
        /// Extends the on, off or number parsing with fmpl, which enables and sets autoFaceMode;
        /// every other form, on included, clears autoFaceMode.
        /// </summary>
        public NovelCommandModel CommandAutoface()
        {
            var model = this.CreateModel();
            var tmpStr = this.GetStringParam(1, "").ToLower();
            var enable = true;
            bool modeFmpl = false;
            if (tmpStr == "fmpl")
            {
                enable = true;
                modeFmpl = true;
            }
            else if (tmpStr == "on")
            {
                enable = true;
            }
            else if (tmpStr == "off")
            {
                enable = false;
            }
            else
            {
                var tmpNum = this.GetIntParam(1, 1);
                enable = tmpNum == 0 ? false : true;
            }
            model.Action = () =>
            {
                cs2Data.autoFace = enable;
                cs2Data.autoFaceMode = modeFmpl;
            };
            return model;
        }

        // Not Support
        public NovelCommandModel CommandAutosave()
        {
            return null;
        }

        /// <summary>
        /// Starts a Fex flow. Parameter 1 picks the mode, parameter 2 names the script and
        /// parameters from 3 are kept raw in 16 slots. An unlisted mode word leaves mode 2, the sel
        /// behaviour, but sets no wait status.
        /// </summary>
        public NovelCommandModel CommandFex()
        {
            var model = this.CreateModel();
            var fesScript = this.GetStringParam(2);
            var prmstr = new string[16];
            for (var i = 0; i < paramLength - 3; i++)
            {
                prmstr[i] = param[3 + i];
            }

            int mode = 2;
            switch (param[1])
            {
                case "inf2":
                    mode = 0;
                    model.WaitStatus.Set(WaitStatus.StatusType.JumpStop);
                    break;
                case "inf2js":
                    mode = 1;
                    model.WaitStatus.Set(WaitStatus.StatusType.Break);
                    break;
                case "sel":
                    mode = 2;
                    model.WaitStatus.Set(WaitStatus.StatusType.JumpStop);
                    break;
                case "end":
                    mode = 10;
                    model.WaitStatus.Set(WaitStatus.StatusType.Break);
                    break;
            }

            model.Action = () =>
            {
                // Nothing runs during log return; inf2js and end are also skipped while jumping,
                // whereas inf2 and sel still push their flows.
                if (cs2Player.flowManager.GetCurrentFlow() == Cs2FlowManager.Flow.LogRet)
                {
                    return;
                }
                if ((mode == 1 || mode == 10) && this.NovelCommand.IsPlayModeJump)
                {
                    return;
                }

                // inf2 and inf2js resolve all 16 slots, with 0 for slots without a parameter, and
                // reset FexSelResult to -1 before pushing Fex.
                if (mode == 0 || mode == 1)
                {
                    var prm = new int[16];
                    for (var i = 0; i < 16; i++)
                    {
                        if (prmstr[i] != null)
                        {
                            prm[i] = SingletonClass<VariableData>.Instance.GetParamInt(0, prmstr[i]);
                        }
                        else
                        {
                            prm[i] = 0;
                        }
                    }
                    cs2Data.FexSelResult = -1;
                    cs2Data.playFesFileName = fesScript;
                    if (cs2Player.flowManager.PushFlow(Cs2FlowManager.Flow.Fex) is Cs2FlowFex flow)
                    {
                        flow.SetInitParam(prm);
                    }
                }
                // sel uses the first extra parameter as FexSelResult and shifts the rest down one
                // place: prmstr[1] becomes prm[0], and prm[15] always stays 0.
                if (mode == 2)
                {
                    var prm = new int[16];
                    for (var i = 1; i < 16; i++)
                    {
                        if (prmstr[i] != null)
                        {
                            prm[i - 1] = SingletonClass<VariableData>.Instance.GetParamInt(0, prmstr[i]);
                        }
                        else
                        {
                            prm[i - 1] = 0;
                        }
                    }
                    cs2Data.FexSelResult = SingletonClass<VariableData>.Instance.GetParamInt(0, prmstr[0]);
                    cs2Data.playFesFileName = fesScript;
                    if (cs2Player.flowManager.PushFlow(Cs2FlowManager.Flow.FexSel) is Cs2FlowFex flow)
                    {
                        flow.SetInitParam(prm);
                    }
                }
                // end only pushes Fexend; the script name and values are not used.
                if (mode == 10)
                {
                    cs2Player.flowManager.PushFlow(Cs2FlowManager.Flow.Fexend);
                }
            };
            return model;
        }

        /// <summary>
        /// Reads one bit of an integer-variable bit field: getfbit result base bit, with all three
        /// resolved when the action runs.
        /// </summary>
        public NovelCommandModel CommandGetfbit()
        {
            var model = this.CreateModel();
            var tmpstr = new string[paramLength - 1];
            for(var i = 0; i < paramLength - 1; i++)
            {
                tmpstr[i] = param[1 + i];
            }
            model.Action = () =>
            {
                var rslt = SingletonClass<VariableData>.Instance.GetParamInt(0, tmpstr[0]);
                var index = SingletonClass<VariableData>.Instance.GetParamInt(0, tmpstr[1]);
                var bit = SingletonClass<VariableData>.Instance.GetParamInt(0, tmpstr[2]);
                // bit / sizeof(int) / 8 equals bit / 32, so a bit number may run past one
                // variable: bit 40 reads variable base + 1 at bit 8 with mask 0x100. The result
                // variable gets 1 or 0.
                index += bit / sizeof(int) / 8;
                bit = bit % (sizeof(int) * 8);
                var mask = (uint)1 << bit;
                var intValue = SingletonClass<VariableData>.Instance.Data.IntVariable;
                if((intValue[index] & mask) != 0)
                {
                    intValue[rslt] = 1;
                }
                else
                {
                    intValue[rslt] = 0;
                }
            };
            return model;
        }

        /// <summary>
        /// Sets one or more bits: setfbit base bit.... lsize counts the bit arguments, and a line
        /// without any returns null. Base and bit numbers are resolved when the action runs.
        /// </summary>
        public NovelCommandModel CommandSetfbit()
        {
            var model = this.CreateModel();
            var lsize = param.Length - 2;
            if (lsize <= 0) return null;
            var tmpstr = new string[paramLength - 1];
            for (var i = 0; i < paramLength - 1; i++)
            {
                tmpstr[i] = param[1 + i];
            }
            model.Action = () =>
            {
                var index = SingletonClass<VariableData>.Instance.GetParamInt(0, tmpstr[0]);
                var bits = new int[lsize];
                for (var i = 0; i < lsize; i++)
                {
                    bits[i] = SingletonClass<VariableData>.Instance.GetParamInt(0, tmpstr[i + 1]);
                }
                var intValue = SingletonClass<VariableData>.Instance.Data.IntVariable;
                for(int i = 0; i < lsize; i++)
                {
                    // Each bit lands in variable base + bit / 32 at position bit % 32. Bit 31 sets
                    // the sign bit, so that variable becomes negative; bit 33 sets bit 1 of base +
                    // 1.
                    var idx = index + bits[i] / (sizeof(int) * 8);
                    bits[i] = bits[i] % (sizeof(int) * 8);
                    var mask = (uint)1 << bits[i];
                    intValue[idx] |= (int)mask;
                }
            };
            return model;
        }

        /// <summary>
        /// Clears bits in the same layout as CommandSetfbit, but base and bit numbers are parsed
        /// when the line is read instead of being resolved at run time, and a line without bit
        /// numbers returns null.
        /// </summary>
        public NovelCommandModel CommandClearfbit()
        {
            var model = this.CreateModel();
            var baseIdx = this.GetIntParam(1, 0);
            var lsize = param.Length - 2;
            if (lsize <= 0) return null;
            var bits = new int[lsize];
            for (var i = 0; i < lsize; i++)
            {
                bits[i] = this.GetIntParam(2 + i, 0);
            }
            model.Action = () =>
            {
                var intValue = SingletonClass<VariableData>.Instance.Data.IntVariable;
                for(var i = 0; i < lsize; i++)
                {
                    // The mask is the complement of the single bit, so only that bit is cleared:
                    // bit 33 ANDs variable base + 1 with ~2.
                    var index = baseIdx + bits[i] / (sizeof(int) * 8);
                    bits[i] = bits[i] % (sizeof(int) * 8);
                    var mask = (uint)~(1 << bits[i]);
                    intValue[index] &= (int)mask;
                }
            };
            return model;
        }

        // Not Support
        public NovelCommandModel CommandSelect2cp()
        {
            return null;
        }

        // Not Support
        public NovelCommandModel CommandView3dscale()
        {
            return null;
        }

        /// <summary>
        /// Both parameters are required or null is returned. Each is evaluated as an expression at
        /// run time; the first gives the string variable number, the second the integer whose
        /// decimal text is stored there, so an expression giving 6 stores the text 6.
        /// </summary>
        public NovelCommandModel CommandStrn()
        {
            var model = this.CreateModel();
            string prm1 = null;
            string prm2 = null;
            if (paramLength >= 2)
            {
                prm1 = param[1];
            }
            if (paramLength >= 3)
            {
                prm2 = param[2];
            }
            if (prm1 == null || prm2 == null) return null;
            model.Action = () =>
            {
                SingletonClass<VariableData>.Instance.CalcExpression(prm1, out string resultmsg);
                SingletonClass<VariableData>.Instance.ResultValue.GetInt(out int index);
                SingletonClass<VariableData>.Instance.CalcExpression(prm2, out resultmsg);
                SingletonClass<VariableData>.Instance.ResultValue.GetInt(out int value);
                SingletonClass<GlobalData>.Instance.stringVariable.SetVariable(index, string.Format("{0}", value));
            };
            return model;
        }

        // Not Support
        public NovelCommandModel CommandCache()
        {
            return null;
        }

        public NovelCommandModel CommandJumpstop()
        {
            return null;
        }

        /// <summary>
        /// Builds a choice list from the script lines that follow. The script name defaults to
        /// select, is replaced by the current window set's Fselect.script when a set exists, and
        /// parameter 1 overrides both.
        /// </summary>
        public NovelCommandModel CommandFselect()
        {
            var model = this.CreateModel();

            var fesName = "select";
            var status = cs2Data.wndInfo.GetCurrentSet();
            if (status != null)
            {
                fesName = status.Fselect.script;
            }
            var fesScript = this.GetStringParam(1, fesName);
            var selectNumber = this.GetIntParam(2, 1);

            // The following lines are consumed here, at parse time, for as long as StepLine
            // returns true. Blank lines are skipped, and a line must split on single spaces into
            // more than two fields to be kept.
            var lines = new List<string[]>();
            // リスト作成
            while(this.NovelCommand.StepLine())
            {
                var line = this.NovelCommand.GetCurrentLine();
                if (!string.IsNullOrWhiteSpace(line))
                {
                    var prm = line.Split(' ', System.StringSplitOptions.None);
                    if (prm.Length > 2)
                    {
                        var set = new string[prm.Length];
                        prm.CopyTo(set, 0);
                        lines.Add(set);
                    }
                }
            }

            // The model is a Break in every case, including the log-return path below.
            model.WaitStatus.Set(WaitStatus.StatusType.Break);
            model.Action = () =>
            {
                // During log return no choice is shown; the next route scene is loaded just as
                // CommandNext does.
                if (cs2Player.flowManager.GetCurrentFlow() == Cs2FlowManager.Flow.LogRet)
                {
                    // ログ会話中ならば、ここで終わり…
                    cs2Data.logReturnCurrentIndex++;
                    var nextScene = cs2Data.routePathInfo.GetRoute(cs2Data.logReturnCurrentIndex).SceneName;
                    if (!this.NovelCommand.LoadScene(nextScene))
                    {
                        PlayingModel.ExitStatus.Set(ExitStatus.StatusType.NothingScene);
                        PlayingModel.WaitStatus.Set(WaitStatus.StatusType.ModeChange);
                        cs2Data.GlobalMode.Set(GlobalMode.StatusType.Wait);
                    }
                    else
                    {
                        // 強制ブレイク
                        model.WaitStatus.Set(WaitStatus.StatusType.Break);
                    }
                    return;
                }

                var selparam = new List<Cs2Data.SelectParam>();
                var position = 0;
                // position counts kept lines before the if test, so a choice hidden by a false if
                // still uses up a number: the second line keeps position 2 even when the first is
                // hidden. position is also the index passed to ConvertLocalizedText.
                foreach (var line in lines)
                {
                    position++;
                    var prm = line;
                    var work = new Cs2Data.SelectParam();
                    var se = new Value.StringEnumerator(string.Join(" ", prm));
                    // A leading if is evaluated through PlayIf; when it holds, the remainder of
                    // the line is split again and parsed as an ordinary choice.
                    if (this.NovelCommand.IsIfCommand(se))
                    {
                        if (!this.NovelCommand.PlayIf(se, false)) continue;
                        prm = se.Remain.Split(' ', System.StringSplitOptions.None);
                    }
                    // Field 0 is the choice number, field 1 the target converted through the
                    // string variables, field 2 the text; fields after the third are ignored.
                    // strorg keeps the text without localization.
                    work.no = SingletonClass<VariableData>.Instance.GetParamInt(0, prm[0]);
                    work.next = SingletonClass<GlobalData>.Instance.stringVariable.Convert(prm[1]);

                    if (prm.Length >= 3)
                    {
                        var tempStr = this.NovelCommand.ConvertLocalizedText(prm[2], position);
                        work.str = SingletonClass<GlobalData>.Instance.stringVariable.Convert(tempStr);
                        work.strorg = SingletonClass<GlobalData>.Instance.stringVariable.Convert(prm[2]);
                    }
                    else
                    {
                        work.str = "";
                    }
                    work.line = position;
                    selparam.Add(work);
                }
                // The selection state is reset and the list stored in cs2Data before the Select
                // flow is pushed, so the flow finds both in place.
                cs2Data.beforeSelInfo.Index = -1;
                cs2Data.beforeSelInfo.Step = -1;
                cs2Data.playFesFileName = fesScript;
                cs2Data.selectParam = selparam;
                cs2Player.flowManager.PushFlow(Cs2FlowManager.Flow.Select);
            };
            return model;
        }

        /// <summary>
        /// Same as CommandParticle2, except that a start line carries an emit value at lparam[4],
        /// so extra values begin at lparam[5] and Start receives emit instead of -1.
        /// </summary>
        public NovelCommandModel CommandParticle3()
        {
            NovelCommandModel retModel = null;

            var index = this.GetIntParam(1, -1);

            string mode;
            string[] lparam;
            if (index == -1)
            {
                mode = this.GetStringParam(1, "");
                lparam = new string[paramLength - 1];
                Array.Copy(param, 1, lparam, 0, param.Length - 1);
            }
            else
            {
                mode = this.GetStringParam(2, "");
                lparam = new string[paramLength - 2];
                Array.Copy(param, 2, lparam, 0, param.Length - 2);
            }

            switch (mode)
            {
                // stop<>
                case "stop":
                    {
                        retModel = this.CreateModel();
                        retModel.Action = () =>
                        {
                            if (index == -1)
                            {
                                cs2Data.globalMotionManager.TerminateParticle();
                            }
                            else
                            {
                                cs2Data.globalMotionManager.TerminateParticle(index);
                            }
                        };
                    }
                    break;
                // set<n,param0~param9>
                case "set":
                    if (index == -1) break;
                    retModel = this.CreateModel();
                    retModel.Action = () =>
                    {
                        var lsize = lparam.Length - 1;
                        var paramList = new float[32];
                        if (lsize > 0)
                        {
                            for (var i = 0; i < lsize && i < 32; i++)
                            {
                                paramList[i] = SingletonClass<VariableData>.Instance.GetParamInt(0, lparam[1 + i]);
                            }
                            for (var i = lsize; i < 32; i++)
                            {
                                paramList[i] = 0F;
                            }
                        }
                        else
                        {
                            for (var i = 0; i < 32; i++)
                            {
                                paramList[i] = 0F;
                            }
                        }
                        if (cs2Data.globalMotionManager.CreateMotion(GlobalMotionManager.MotionType.PARTICLE, index) is GlobalMotionParticle motion)
                        {
                            motion.ChangeParam(paramList);
                        }
                    };
                    break;
                // alpha<n,al>
                case "alpha":
                    if (index == -1) break;
                    retModel = this.CreateModel();
                    retModel.Action = () =>
                    {
                        var instVariable = SingletonClass<VariableData>.Instance;
                        var al = instVariable.GetParamInt(0, lparam[1]);
                        if (cs2Data.globalMotionManager.GetMotion(GlobalMotionManager.MotionType.PARTICLE, index) is GlobalMotionParticle motion)
                        {
                            motion.SetAlpha((byte)al);
                        }
                    };
                    break;
                // fade<n,wait,al,loop>
                case "fade":
                    if (index == -1) break;
                    retModel = this.CreateModel();
                    retModel.Action = () =>
                    {
                        if (lparam.Length >= 4)
                        {
                            var instVariable = SingletonClass<VariableData>.Instance;
                            var wait = instVariable.GetParamInt(0, lparam[1]);
                            var al = instVariable.GetParamInt(0, lparam[2]);
                            var loop = instVariable.GetParamInt(255, lparam[3]);
                            if (cs2Data.globalMotionManager.GetMotion(GlobalMotionManager.MotionType.PARTICLE, index) is GlobalMotionParticle motion)
                            {
                                motion.FadeAlpha(wait / 60F, (byte)al, (byte)loop);
                            }
                        }
                    };
                    break;
                // <n,file,hX,hY,em,param0~param9>
                default:
                    if (index != -1)
                    {
                        retModel = this.CreateModel();
                        retModel.Action = () =>
                        {
                            if (lparam.Length >= 5)
                            {
                                cs2Data.globalMotionManager.TerminateParticle(index);
                                var instParam = SingletonClass<GlobalData>.Instance.stringVariable;
                                var instVariable = SingletonClass<VariableData>.Instance;
                                var fileName = instParam.Convert(lparam[0]);
                                var tagName = instParam.Convert(lparam[1]);
                                var posX = instVariable.GetParamInt(0, lparam[2]);
                                var posY = instVariable.GetParamInt(0, lparam[3]);
                                var emit = instVariable.GetParamInt(0, lparam[4]);
                                // With exactly five entries lsize is 0 and all 32 values are zero.
                                var lsize = lparam.Length - 5;
                                var paramList = new float[32];
                                if (lsize > 0)
                                {
                                    for (var i = 0; i < lsize && i < 32; i++)
                                    {
                                        paramList[i] = instVariable.GetParamInt(0, lparam[5 + i]);
                                    }
                                    for (var i = lsize; i < 32; i++)
                                    {
                                        paramList[i] = 0F;
                                    }
                                }
                                else
                                {
                                    for (var i = 0; i < 32; i++)
                                    {
                                        paramList[i] = 0F;
                                    }
                                }

                                if (cs2Data.globalMotionManager.CreateMotion(GlobalMotionManager.MotionType.PARTICLE, index) is GlobalMotionParticle motion)
                                {
                                    if (!motion.Start(fileName, tagName, posX, posY, emit, paramList))
                                    {
                                        cs2Data.globalMotionManager.TerminateParticle(index);
                                    }
                                }
                            }
                        };
                    }
                    break;
            }

            return retModel;
        }

        /// <summary>
        /// novel on, in any letter case, switches to Novel message mode and records the current
        /// step as the page top; any other value or none switches to Scene mode with a page top of
        /// -1.
        /// </summary>
        public NovelCommandModel CommandNovel()
        {
            var mode = Cs2Data.MesMode.Scene;
            var tmpStr = this.GetStringParam(1, "off").ToLower();
            if (tmpStr == "on")
            {
                mode = Cs2Data.MesMode.Novel;
            }

            var model = this.CreateModel();
            model.Action = () =>
            {
                cs2Data.mesMode = mode;
                if (mode == Cs2Data.MesMode.Novel)
                {
                    cs2Data.novelPageTopIndex = cs2Player.GetCurrentStepNo();
                }
                else
                {
                    cs2Data.novelPageTopIndex = -1;
                }
            };
            return model;
        }

        // Not Support
        public NovelCommandModel CommandUndo()
        {
            return null;
        }

        public NovelCommandModel CommandSysbtn()
        {
            return null;
        }

        /// <summary>
        /// Computes a weekday number from year, month and day and stores it in the variable named
        /// by parameter 1. All four values are resolved at run time from a copy of the parameter
        /// array.
        /// </summary>
        public NovelCommandModel CommandWeek()
        {
            var p = new string[paramLength];
            Array.Copy(param, 0, p, 0, param.Length);
            var model = this.CreateModel();
            model.Action = () =>
            {
                int result = SingletonClass<VariableData>.Instance.GetParamInt(0, p[1]),
                        Y = SingletonClass<VariableData>.Instance.GetParamInt(0, p[2]),
                        m = SingletonClass<VariableData>.Instance.GetParamInt(0, p[3]),
                        d = SingletonClass<VariableData>.Instance.GetParamInt(0, p[4]);

                // January and February are counted as months 14 and 15 of the previous year; the
                // other months are raised by one, so March becomes 4 and December 13.
                if (m <= 2)
                {
                    Y--;
                    m += 13;
                }
                else { m++; }

                int mul_year, mul_month, div_year, div_5, div_400;
                // The year and month products are truncated to int; Y / 400 is added and Y / 100
                // subtracted before the fixed offset is taken away.
                mul_year = (int)(Y * 365.25);
                mul_month = (int)(m * 30.6);
                div_400 = Y / 400;
                div_5 = Y / 100;
                int data = mul_year + mul_month + div_400 + d - div_5 - 429;
                // data - data / 7 * 7 equals data % 7 for non-negative data; adding 1 and taking %
                // 7 again yields a number from 0 to 6.
                data = data - data / 7 * 7 + 1;
                data %= 7;
                SingletonClass<VariableData>.Instance.Data.IntVariable[result] = data;
            };
            return model;
        }

        // Not Support
        public NovelCommandModel CommandThumbnail()
        {
            return null;
        }

        /// <summary>
        /// Returns to normal play only while read-skip mode is on; otherwise nothing changes.
        /// autostop does the same for auto-next mode.
        /// </summary>
        public NovelCommandModel CommandSkipstop()
        {
            var model = this.CreateModel();
            model.Action = () =>
            {
                if (cs2Data.modeReadSkip)
                {
                    cs2Player.ChangePlayMode(Cs2Player.PlayMode.Normal);
                }
            };
            return model;
        }

        public NovelCommandModel CommandAutostop()
        {
            var model = this.CreateModel();
            model.Action = () =>
            {
                if (cs2Data.modeAutoNext)
                {
                    cs2Player.ChangePlayMode(Cs2Player.PlayMode.Normal);
                }
            };
            return model;
        }

        /// <summary>
        /// Any non-zero parameter sets ForceMesWndDel. Show is then called with the window's
        /// present display state, so the window is shown again as it already was after the flag has
        /// changed.
        /// </summary>
        public NovelCommandModel CommandForcemesdel()
        {
            var model = this.CreateModel();
            var del = this.GetIntParam(1);
            model.Action = () =>
            {
                cs2Data.ForceMesWndDel = del != 0;
                cs2Data.messageWindow.Show(cs2Data.messageWindow.isDisplay);
            };
            return model;
        }

        // Not Support
        public NovelCommandModel CommandVoiceoff()
        {
            return null;
        }

        /// <summary>
        /// Starts an RWMOS motion unless skipping. Frame falls back to nDrawDefTime as it stands
        /// when the line is parsed; size defaults to 32, near to 45000, and mode is parameter 3.
        /// Unlike CommandRdraw, isExecOneshot is not consulted.
        /// </summary>
        public NovelCommandModel CommandRwmos()
        {
            var model = this.CreateModel();
            var frame = this.GetIntParam(1, this.cs2Data.nDrawDefTime);
            var size = this.GetIntParam(2, 32);
            var mode = this.GetIntParam(3);
            var near = this.GetIntParam(4, 45000);
            model.Action = () =>
            {
                if (!cs2Player.GetSkipStatus())
                {
                    if (this.cs2Data.globalMotionManager.CreateMotion(GlobalMotionManager.MotionType.RWMOS, 0) is GlobalMotionWMosaic motion)
                    {
                        motion.Start(frame, size, mode, near);
                    }
                }
            };
            return model;
        }

        /// <summary>
        /// Same parameters and defaults as CommandRwmos, creating an RFMOS motion instead.
        /// </summary>
        public NovelCommandModel CommandRfmos()
        {
            var model = this.CreateModel();
            var frame = this.GetIntParam(1, this.cs2Data.nDrawDefTime);
            var size = this.GetIntParam(2, 32);
            var mode = this.GetIntParam(3);
            var near = this.GetIntParam(4, 45000);
            model.Action = () =>
            {
                if (!cs2Player.GetSkipStatus())
                {
                    if (this.cs2Data.globalMotionManager.CreateMotion(GlobalMotionManager.MotionType.RFMOS, 0) is GlobalMotionFMosaic motion)
                    {
                        motion.Start(frame, size, mode, near);
                    }
                }
            };
            return model;
        }

        // Not Support
        public NovelCommandModel CommandWbreak()
        {
            return null;
        }

        /// <summary>
        /// Returns null without a label. The label is resolved at run time and passed to CallLabel;
        /// return later leaves it through PopCurrent.
        /// </summary>
        public NovelCommandModel CommandCall()
        {
            var model = this.CreateModel();
            string labelStr = null;
            if (paramLength >= 2)
            {
                labelStr = param[1];
            }
            if (labelStr == null) return null;
            model.Action = () =>
            {
                var label = this.GetStringParam(labelStr);
                this.NovelCommand.CallLabel(label);
            };
            return model;
        }

        public NovelCommandModel CommandReturn()
        {
            var model = this.CreateModel();
            model.Action = () => this.NovelCommand.PopCurrent();
            return model;
        }

        /// <summary>
        /// Parameter 1 is 1-based and stored 0-based: dic_reg 1 name registers index 0. After
        /// Appear, if the dictionary reports an append and the configured DictionaryApendVar is not
        /// -1, that integer variable is set to 1.
        /// </summary>
        public NovelCommandModel CommandDic_reg()
        {
            var model = this.CreateModel();
            var index = this.GetIntParam(1) - 1;
            var title = this.GetStringParam(2);
            model.Action = () =>
            {
                var dictionary = SingletonClass<GlobalData>.Instance.dictionary;
                if (dictionary != null)
                {
                    dictionary.Appear(title, index);
                    if (dictionary.IsApend())
                    {
                        var instIntValue = SingletonClass<VariableData>.Instance.Data.IntVariable;
                        var dictionaryIndex = SingletonClass<ConfigData>.Instance.SystemSetting.DictionaryApendVar;
                        if (dictionaryIndex != -1)
                        {
                            instIntValue[dictionaryIndex] = 1;
                        }
                    }
                }
            };
            return model;
        }

        // Not Support
        public NovelCommandModel CommandAuto_next()
        {
            return null;
        }

        public NovelCommandModel CommandLog_clear()
        {
            var model = this.CreateModel();
            model.Action = () => cs2Data.ClearLog();
            return model;
        }

        /// <summary>
        /// Clears the dictionary's append state that CommandDic_reg reports through IsApend;
        /// nothing happens when no dictionary exists.
        /// </summary>
        public NovelCommandModel CommandDic_reset_apend()
        {
            var model = this.CreateModel();
            model.Action = () =>
            {
                var dictionary = SingletonClass<GlobalData>.Instance.dictionary;
                if (dictionary != null)
                {
                    dictionary.ClearApend();
                }
            };
            return model;
        }

        /// <summary>
        /// Parameter 1 is resolved when the action runs and written to the log; debug logs the
        /// integer value of its parameter instead.
        /// </summary>
        public NovelCommandModel CommandDbgstr()
        {
            var model = this.CreateModel();
            var prm1 = param[1];
            model.Action = () => global::DalraDor.DalraDor.Log(this.GetStringParam(prm1));
            return model;
        }

        public NovelCommandModel CommandDebug()
        {
            var model = this.CreateModel();
            var dbgNumber = this.GetStringParam(1);
            model.Action = () => global::DalraDor.DalraDor.Log(SingletonClass<VariableData>.Instance.GetParamInt(0, dbgNumber).ToString());
            return model;
        }

        /// <summary>
        /// Controls one of the four desyncFes banks, 0 to 3; any other bank returns null. With no
        /// parameter after the bank, the bank is initialised; otherwise it boots with a save flag,
        /// a VRAM choice where non-zero picks System, a script name and 16 integers from parameters
        /// 5 to 20, each 0 when absent. Both actions are skipped while jumping.
        /// </summary>
        public NovelCommandModel CommandFesds()
        {
            var bank = this.GetIntParam(1, 0);
            if (bank < 0 || bank >= 4) return null;
            var model = this.CreateModel();
            if (paramLength <= 2)
            {
                // 解放
                model.Action = () =>
                {
                    if (!this.NovelCommand.IsPlayModeJump)
                    {
                        cs2Data.desyncFes[bank].Initialize(cs2Data);
                    }
                };
            }
            else
            {
                // 起動
                var save = this.GetIntParam(2, 0) != 0;
                var vram = this.GetIntParam(3, 0) != 0 ? SystemData.ReferenceVram.System : SystemData.ReferenceVram.Game;
                var script = this.GetStringParam(4);
                var prm = new int[16];
                for (var i = 0; i < 16; i++)
                {
                    prm[i] = this.GetIntParam(5 + i, 0);
                }
                model.Action = () =>
                {
                    if (!this.NovelCommand.IsPlayModeJump)
                    {
                        cs2Data.desyncFes[bank].Boot(script, save, vram, prm);
                    }
                };
            }
            return model;
        }

        public NovelCommandModel CommandCallmestag()
        {
            return null;
        }

        public NovelCommandModel CommandDic_check_update()
        {
            return null;
        }

        public NovelCommandModel CommandJs_call()
        {
            return null;
        }

        public NovelCommandModel CommandJs()
        {
            return null;
        }

        public NovelCommandModel CommandJsjs()
        {
            return null;
        }

        /// <summary>
        /// Resets the before-selection info to -1/-1, as CommandFessel and CommandFselect do before
        /// pushing their flows.
        /// </summary>
        public NovelCommandModel CommandBs_clear()
        {
            var model = this.CreateModel();
            model.Action = () =>
            {
                cs2Data.beforeSelInfo.Index = -1;
                cs2Data.beforeSelInfo.Step = -1;
            };
            return model;
        }

        // Not Support
        public NovelCommandModel CommandRpflip()
        {
            return null;
        }

        // Not Support
        public NovelCommandModel CommandRcflip()
        {
            return null;
        }

        // Not Support
        public NovelCommandModel CommandDrama()
        {
            return null;
        }

        // Not Support
        public NovelCommandModel CommandScenetitle()
        {
            return null;
        }

        // Not Support
        public NovelCommandModel CommandSteam()
        {
            return null;
        }

        // Not Support
        public NovelCommandModel CommandCancellabel()
        {
            return null;
        }

        /// <summary>
        /// Looks up emotion info for the character name in parameter 1 and writes the results
        /// through variable numbers given as arguments. The ID, the two offset inputs and the four
        /// target numbers are resolved at run time. offsetX, offsetY and timeswitch go to integer
        /// variables, and tex goes to the string variable numbered by retTex.
        /// </summary>
        public NovelCommandModel CommandEmoinfo_getinfo()
        {
            var model = this.CreateModel();
            if (paramLength < 8) return null;
            var charName = this.GetStringParam(1);
            var emoID = this.GetStringParam(2);
            var emoOffsetXMg = this.GetStringParam(3);
            var emoOffsetYMg = this.GetStringParam(4);
            var retX = this.GetStringParam(5);
            var retY = this.GetStringParam(6);
            var retTS = this.GetStringParam(7);
            var retTex = this.GetStringParam(8);
            model.Action = () =>
            {
                var iEmoID = SingletonClass<VariableData>.Instance.GetParamInt(0, emoID);
                var iEmoOffsetXMg = SingletonClass<VariableData>.Instance.GetParamInt(0, emoOffsetXMg);
                var iEmoOffsetYMg = SingletonClass<VariableData>.Instance.GetParamInt(0, emoOffsetYMg);
                var iRetX = SingletonClass<VariableData>.Instance.GetParamInt(0, retX);
                var iRetY = SingletonClass<VariableData>.Instance.GetParamInt(0, retY);
                var iRetTS = SingletonClass<VariableData>.Instance.GetParamInt(0, retTS);
                var iRetTex = SingletonClass<VariableData>.Instance.GetParamInt(0, retTex);
                cs2Data.emotionInfo.GetInfo(charName, iEmoID, iEmoOffsetXMg, iEmoOffsetYMg, out int offsetX, out int offsetY, out int timeswitch, out string tex);
                var instIntVal = SingletonClass<VariableData>.Instance.Data.IntVariable;
                instIntVal[iRetX] = offsetX;
                instIntVal[iRetY] = offsetY;
                instIntVal[iRetTS] = timeswitch;
                SingletonClass<GlobalData>.Instance.stringVariable.SetVariable(iRetTex, tex);
            };
            return model;
        }

        /// <summary>
        /// Resolves the character, position and emotion IDs at run time and writes the X and Y
        /// offsets from GetOffset into the integer variables named by parameters 4 and 5.
        /// </summary>
        public NovelCommandModel CommandEmoinfo_getoffset()
        {
            var model = this.CreateModel();
            if (paramLength < 5) return null;
            var chID = this.GetStringParam(1);
            var posID = this.GetStringParam(2);
            var emoID = this.GetStringParam(3);
            var retX = this.GetStringParam(4);
            var retY = this.GetStringParam(5);
            model.Action = () =>
            {
                var iChID = SingletonClass<VariableData>.Instance.GetParamInt(0, chID);
                var iPosID = SingletonClass<VariableData>.Instance.GetParamInt(0, posID);
                var iEmoID = SingletonClass<VariableData>.Instance.GetParamInt(0, emoID);
                var iRetX = SingletonClass<VariableData>.Instance.GetParamInt(0, retX);
                var iRetY = SingletonClass<VariableData>.Instance.GetParamInt(0, retY);
                cs2Data.emotionInfo.GetOffset(iChID, iPosID, iEmoID, out int offsetX, out int offsetY);
                var instIntVal = SingletonClass<VariableData>.Instance.Data.IntVariable;
                instIntVal[iRetX] = offsetX;
                instIntVal[iRetY] = offsetY;
            };
            return model;
        }

        /// <summary>
        /// Passes a command to regidentScriptManager: parameter 1 is the index, default 0, and
        /// parameters from 2 are read as strings at parse time into a local array that hides the
        /// param field. The call is skipped when the manager is null.
        /// </summary>
        public NovelCommandModel CommandRs()
        {
            var model = this.CreateModel();
            if (paramLength < 2) return null;
            var regIndex = this.GetIntParam(1, 0);
            var param = new string[paramLength - 2];
            for(var i = 0; i < param.Length; i++)
            {
                param[i] = this.GetStringParam(2 + i);
            }
            model.Action = () =>
            {
                cs2Data.regidentScriptManager?.Command(regIndex, param);
            };
            return model;
        }

        /// <summary>
        /// Works on an integer map: intmap scope command args.... global picks the map in
        /// GlobalData, any other scope word the one in cs2Data. Arguments are kept raw and resolved
        /// at run time; an unlisted command does nothing.
        /// </summary>
        public NovelCommandModel CommandIntMap()
        {
            var model = this.CreateModel();
            if (paramLength < 3) return null;
            var isLocal = true;
            if (GetStringParam(1) == "global")
            {
                isLocal = false;
            }
            var command = GetStringParam(2);
            var prm = new string[paramLength - 3];
            for (var i = 0; i < prm.Length; i++)
            {
                prm[i] = param[3 + i];
            }
            model.Action = () =>
            {
                IntMap intMap;
                if (isLocal)
                {
                    intMap = this.cs2Data.intMap;
                }
                else
                {
                    intMap = SingletonClass<GlobalData>.Instance.intMap;
                }
                var iv = SingletonClass<VariableData>.Instance.Data.IntVariable;
                switch (command)
                {
                    // set num value stores value under num; get result num copies the stored value
                    // into integer variable result. Both need two arguments and do nothing with
                    // fewer.
                    case "set":
                        if (prm.Length < 2) return;
                        {
                            var num = SingletonClass<VariableData>.Instance.GetParamInt(0, prm[0]);
                            var value = SingletonClass<VariableData>.Instance.GetParamInt(0, prm[1]);
                            intMap.Set(num, value);
                            return;
                        }
                    case "get":
                        if (prm.Length < 2) return;
                        {
                            var result = SingletonClass<VariableData>.Instance.GetParamInt(0, prm[0]);
                            var num = SingletonClass<VariableData>.Instance.GetParamInt(0, prm[1]);
                            var value = intMap.Get(num);
                            iv[result] = value;
                            return;
                        }
                    // count result k1 v1 k2 v2... counts the pairs whose stored value equals the
                    // expected one; the loop consumes two entries per pair and drops a trailing
                    // key without a value. Example: count 9 1 5 2 7 writes 2 into variable 9 when
                    // the map holds 5 under 1 and 7 under 2.
                    case "count":
                        {
                            if (prm.Length >= 3)
                            {
                                var result = SingletonClass<VariableData>.Instance.GetParamInt(0, prm[0]);
                                var count = 0;
                                for (var i = 1; i < prm.Length; i++)
                                {
                                    var num = SingletonClass<VariableData>.Instance.GetParamInt(0, prm[i]);
                                    i++;
                                    if (i >= prm.Length) break;
                                    var value1 = intMap.Get(num);
                                    var value2 = SingletonClass<VariableData>.Instance.GetParamInt(0, prm[i]);
                                    if (value1 == value2)
                                    {
                                        count++;
                                    }
                                }
                                iv[result] = count;
                            }
                            return;
                        }
                }
            };
            return model;
        }

        /// <summary>
        /// With exactly one argument the named script is released. With load, parameter 2 is a name
        /// and parameters from 3 are values; the action stores prm[0] as playFesFileName and pushes
        /// the LuaScript flow. Otherwise parameter 1 is the name and the rest are passed to
        /// CommandFromScene. All forms carry JumpStop.
        /// </summary>
        public NovelCommandModel CommandLua()
        {
            var model = this.CreateModel();
            if (paramLength < 2) return null;
            var load = false;
            var clear = false;
            var tmp = this.GetStringParam(1);
            string[] prm = null;
            string name;
            if (paramLength == 2)
            {
                clear = true;
                name = tmp;
            }
            else
            {
                int p;
                if (tmp == "load")
                {
                    load = true;
                    name = this.GetStringParam(2);
                    p = 3;
                }
                else
                {
                    name = tmp;
                    p = 2;
                }
                prm = new string[paramLength - p];
                for (var i = 0; i < paramLength - p; i++)
                {
                    prm[i] = this.GetStringParam(p + i);
                }
            }

            model.WaitStatus.Set(WaitStatus.StatusType.JumpStop);

            model.Action = () =>
            {
                var instLua = SingletonClass<LuaManager>.Instance;
                if (clear)
                {
                    instLua.ReleaseFromScene(name);
                }
                else
                {
                    if (load)
                    {
                        cs2Data.playFesFileName = prm[0];
                        cs2Player.flowManager.PushFlow(Cs2FlowManager.Flow.LuaScript);
                    }
                    else
                    {
                        instLua.CommandFromScene(name, prm);
                    }
                }
            };

            return model;
        }

        /// <summary>
        /// Same argument layout as CommandLua, addressed to PythonManager; load calls
        /// LoadFromScene(name, prm[0]) instead of pushing a flow, and no wait status is set.
        /// </summary>
        public NovelCommandModel CommandPy()
        {
            var model = this.CreateModel();
            if (paramLength < 2) return null;
            var load = false;
            var clear = false;
            var tmp = this.GetStringParam(1);
            string[] prm = null;
            string name;
            if (paramLength == 2)
            {
                clear = true;
                name = tmp;
            }
            else
            {
                int p;
                if (tmp == "load")
                {
                    load = true;
                    name = this.GetStringParam(2);
                    p = 3;
                }
                else
                {
                    name = tmp;
                    p = 2;
                }
                prm = new string[paramLength - p];
                for (var i = 0; i < paramLength - p; i++)
                {
                    prm[i] = this.GetStringParam(p + i);
                }
            }
            model.Action = () =>
            {
                var instLua = SingletonClass<PythonManager>.Instance;
                if (clear)
                {
                    instLua.ReleaseFromScene(name);
                }
                else
                {
                    if (load)
                    {
                        instLua.LoadFromScene(name, prm[0]);
                    }
                    else
                    {
                        instLua.CommandFromScene(name, prm);
                    }
                }
            };

            return model;
        }

        /// <summary>
        /// Parameter 1 is the tips ID, -1 if absent; the action sends it to the message window and
        /// records it in CurrentTipsID only when it is not negative and the player is not jumping.
        /// </summary>
        public NovelCommandModel CommandMestips()
        {
            var model = this.CreateModel();
            if (paramLength < 2) return null;
            var id = this.GetIntParam(1, -1);
            model.Action = () =>
            {
                if (id >= 0 && !this.NovelCommand.IsPlayModeJump)
                {
                    this.cs2Data.messageWindow.SendTips(id);
                    this.cs2Player.CurrentTipsID = id;
                }
            };
            return model;
        }
        #endregion
    }
}
