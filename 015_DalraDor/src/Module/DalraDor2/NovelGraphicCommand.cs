/*
 * Turns one parsed script line for a graphic, plane, effect plane, emote plane or camera type into
 * a NovelCommandModel whose Action later applies the change through the matching controller or
 * manager. QueueCommand is the entry point. It records the type in graphicType and reads the
 * target keys from the second argument, or generates every id when that argument is already an
 * operation name. It then slices the remaining arguments into the inherited param array and looks
 * the operation up, first in the shared NovelCommands table and then in the type-specific table
 * built in _Initialize. When no table matches, the leftover argument is read as a file name, a
 * colour or a plane size, depending on the type. Every QueueCommand call overwrites the keys and
 * graphicType fields, so most handlers copy them into locals, and most Actions turn the key
 * expressions into manager keys only when they run, through GetConvertKeyList.
 */
using System;
using DalraDor.Value;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace DalraDor.Module.DalraDor2
{
    public class NovelGraphicCommand : NovelCommandTable<NovelGraphicCommand>
    {
        /// <summary>
        /// Operation names that are valid only for graphic types. Many names map to CommandMotion,
        /// which gets the name back as the first token of its motion string. A name that appears in
        /// several tables, such as "mode" or "stop", is routed by whichever table the type's
        /// dispatcher checks.
        /// </summary>
        private Dictionary<string, NovelCommandDelegate> GraphicCommands;
        /// <summary>
        /// Operation names used by the plane dispatchers. CommandPlane, CommandEfkPlane and
        /// CommandEmotePlane all search this one table, so plane, effect plane and emote plane
        /// types share the same operation set.
        /// </summary>
        private Dictionary<string, NovelCommandDelegate> PlaneCommands;
        /// <summary>
        /// Operation names accepted for camera types. Only stop, delay and motion names are
        /// present, so any other operation for a camera falls through to the shared table and
        /// otherwise yields no model.
        /// </summary>
        private Dictionary<string, NovelCommandDelegate> CameraCommands;

        /// <summary>
        /// Type of the object the current command targets. QueueCommand sets it on each call, and
        /// the handlers read it while building the model. Actions that run later capture it into a
        /// local (gtype) first, because the field may already belong to another command by then.
        /// </summary>
        protected GraphicType graphicType;
        /// <summary>
        /// Key expressions for the current command. They are either the normalised second argument
        /// or the ids "0" to MaxCount-1 when keys are omitted. Lambdas in CommandGraphicAllClear
        /// also reassign this field at run time, which is one reason the handlers copy it into
        /// keylist before building an Action.
        /// </summary>
        private string[] keys;

        /// <summary>
        /// Each of the three lookups clears and then fills the inherited commandDelegate field, not
        /// a local. A caller therefore pairs a true result directly with CallCommand, before any
        /// other lookup can overwrite the delegate.
        /// </summary>
        private bool TryGetGraphicCommand(string command)
        {
            commandDelegate = null;
            return GraphicCommands.TryGetValue(command, out commandDelegate);
        }

        private bool TryGetPlaneCommand(string command)
        {
            commandDelegate = null;
            return PlaneCommands.TryGetValue(command, out commandDelegate);
        }

        private bool TryGetCameraCommand(string command)
        {
            commandDelegate = null;
            return CameraCommands.TryGetValue(command, out commandDelegate);
        }

        /// <summary>
        /// Used by QueueCommand to decide whether the second argument is an operation instead of a
        /// key. It checks the shared, graphic and plane tables only, so a key written as the same
        /// text as any of those operation names is always read as an operation.
        /// </summary>
        private bool IsCommand(string command)
        {
            if (NovelCommands.ContainsKey(command)) return true;
            if (GraphicCommands.ContainsKey(command)) return true;
            if (PlaneCommands.ContainsKey(command)) return true;
            return false;
        }

        protected override void _Initialize()
        {
            // The base initialisation runs first, and then NovelCommands is replaced with this
            // class's own table. Anything the base placed in that field is therefore not kept.
            base._Initialize();

            // Operations shared by all types, which QueueCommand and every dispatcher try through
            // TryGetCommand. Note the capitalised "Command" key: dictionary lookups here are
            // case-sensitive, so "command" would not match it.
            NovelCommands = new Dictionary<string, NovelCommandDelegate>
            {
                {"raster", CommandRaster},
                {"persmode", CommandPersmode},
                {"attr", CommandAttr},
                {"attr_def", CommandAttr_def},
                {"packpl", CommandPackpl},
                {"attpos", CommandAttpos},
                {"lipbank", CommandLipbank},
                {"veff", CommandVeff},
                {"anm", CommandAnm},
                {"anmset", CommandAnmset},
                {"anmframe", CommandAnmframe},
                {"attach", CommandAttach},
                {"loc", CommandLoc},
                {"skip", CommandSkip},
                {"plmode", CommandPlmode},
                {"Command", CommandCommand},
                {"action", CommandAction},
                {"wait", CommandWait},
                {"topmask", CommandTopmask},
                {"actcnv", CommandActcnv},
                {"autosave", CommandAutosave},
                {"m2eff", CommandM2eff},
                {"m2att", CommandM2att},
                {"m2fspeed", CommandM2fspeed},
                {"m2prmscale", CommandM2prmscale},
                {"m2body", CommandM2body},
                {"m2iner", CommandM2iner},
                {"m2enable_blink", CommandM2enable_blink},
                {"m2enable_lip", CommandM2enable_lip},
                {"m2splay", CommandM2splay},
                {"m2draw", CommandM2draw},
                {"m2wmot", CommandM2wmot},
                {"m2intmot", CommandM2intmot},
                {"touch", CommandTouch},
            };

            // Table for graphic types. It is searched by CommandGraphic after QueueCommand's
            // shared-table lookup has failed.
            GraphicCommands = new Dictionary<string, NovelCommandDelegate>
            {
                {"def", CommandDef},
                {"blur", CommandBlur},
                {"mode", CommandMode},
                {"tone", CommandTone},
                {"pl", CommandPl},
                {"stop", CommandStop},
                {"clone", CommandClone},
                {"delay", CommandDelay},
                {"2d", Command2D},
                {"3d", Command3D},
                {"base", CommandMotion},
                {"pos", CommandMotion},
                {"scale", CommandMotion},
                {"rot", CommandMotion},
                {"blend", CommandMotion},
                {"disp", CommandMotion},
                {"shift", CommandMotion},
                {"pri", CommandMotion},
                {"color", CommandMotion},
                {"fade", CommandMotion},
                {"fade2", CommandMotion},
                {"cfade", CommandMotion},
                {"move", CommandMotion},
                {"amove1", CommandMotion},
                {"amove2", CommandMotion},
                {"amove3", CommandMotion},
                {"arc", CommandMotion},
                {"quake", CommandMotion},
                {"shake", CommandMotion},
                {"spline", CommandMotion},
                {"spline_r", CommandMotion},
                {"spline_s", CommandMotion},
                {"pend", CommandMotion},
                {"mrot", CommandMotion},
                {"ascale1", CommandMotion},
                {"ascale2", CommandMotion},
                {"ascale3", CommandMotion},
                {"arot1", CommandMotion},
                {"arot2", CommandMotion},
                {"arot3", CommandMotion},
                {"mcquake", CommandMotion},
                {"mcshake", CommandMotion},
                {"mcspline", CommandMotion},
                {"mcmove", CommandMotion},
                {"mcfade", CommandMotion},
                {"mcdisp", CommandMotion},
                {"mcmovest", CommandMotion},
                {"mcarc", CommandMotion},
                {"mcrot", CommandMotion},
                {"mcscale", CommandMotion},
                {"mcscalecos", CommandMotion},
                {"mcscalesin", CommandMotion},
                {"mcpend", CommandMotion},
                {"mcspline_r", CommandMotion},
                {"mcspline_s", CommandMotion},
                {"m2arc", CommandMotion},
                {"m2fade", CommandMotion},
                {"m2move", CommandMotion},
                {"m2quake", CommandMotion},
                {"m2spline", CommandMotion},
                {"m2shake", CommandMotion},
                {"m2amove1", CommandMotion},
                {"m2amove2", CommandMotion},
                {"m2amove3", CommandMotion},
                {"m2amove1p", CommandMotion},
                {"m2amove2p", CommandMotion},
                {"m2amove3p", CommandMotion},
                {"m2splinep", CommandMotion},
                {"m2rot", CommandMotion},
                {"m2scale", CommandMotion},
                {"m2pend", CommandMotion},
                {"m2spline_r", CommandMotion},
                {"m2spline_s", CommandMotion},
                {"m2ascale1", CommandMotion},
                {"m2ascale2", CommandMotion},
                {"m2ascale3", CommandMotion},
                {"m2ascale1p", CommandMotion},
                {"m2ascale2p", CommandMotion},
                {"m2ascale3p", CommandMotion},
            };

            // Table for plane, effect plane and emote plane types. Besides the motion names, it
            // adds plane-only creators such as vram, video, camera, mask and capture.
            PlaneCommands = new Dictionary<string, NovelCommandDelegate>
            {
                {"vram", CommandVram},
                {"bmode", CommandBmode},
                {"mode", CommandMode},
                {"after", CommandAfter},
                {"video", CommandVideo},
                {"vcom", CommandVcom},
                {"stop", CommandStop},
                {"speed", CommandSpeed},
                {"camera", CommandCameraPlane},
                {"mask", CommandPlaneMask},
                {"clone", CommandClone},
                {"2d", Command2D},
                {"3d", Command3D},
                {"blur", CommandBlur},
                {"tone", CommandTone},
                {"delay", CommandDelay},
                {"capture", CommandCapture},
                {"base", CommandMotion},
                {"pos", CommandMotion},
                {"scale", CommandMotion},
                {"blend", CommandMotion},
                {"disp", CommandMotion},
                {"shift", CommandMotion},
                {"rot", CommandMotion},
                {"pri", CommandMotion},
                {"color", CommandMotion},
                {"fade", CommandMotion},
                {"fade2", CommandMotion},
                {"cfade", CommandMotion},
                {"move", CommandMotion},
                {"amove1", CommandMotion},
                {"amove2", CommandMotion},
                {"amove3", CommandMotion},
                {"arc", CommandMotion},
                {"quake", CommandMotion},
                {"shake", CommandMotion},
                {"spline", CommandMotion},
                {"mcquake", CommandMotion},
                {"mcshake", CommandMotion},
                {"mcspline", CommandMotion},
                {"mcmove", CommandMotion},
                {"mcfade", CommandMotion},
                {"mcdisp", CommandMotion},
                {"mcmovest", CommandMotion},
                {"mcarc", CommandMotion},
                {"m2arc", CommandMotion},
                {"m2fade", CommandMotion},
                {"m2fade2", CommandMotion},
                {"m2move", CommandMotion},
                {"m2quake", CommandMotion},
                {"m2spline", CommandMotion},
                {"m2shake", CommandMotion},
                {"m2amove1", CommandMotion},
                {"m2amove2", CommandMotion},
                {"m2amove3", CommandMotion},
                {"m2amove1p", CommandMotion},
                {"m2amove2p", CommandMotion},
                {"m2amove3p", CommandMotion},
                {"m2splinep", CommandMotion},
                {"mscale", CommandMotion},
                {"spline_s", CommandMotion},
                {"mrot", CommandMotion},
                {"spline_r", CommandMotion},
                {"pend", CommandMotion},
                {"ascale1", CommandMotion},
                {"ascale2", CommandMotion},
                {"ascale3", CommandMotion},
                {"arot1", CommandMotion},
                {"arot2", CommandMotion},
                {"arot3", CommandMotion},
                {"mcrot", CommandMotion},
                {"mcscalecos", CommandMotion},
                {"mcscalesin", CommandMotion},
                {"mcspline_r", CommandMotion},
                {"mcspline_s", CommandMotion},
                {"mccfade", CommandMotion},
                {"mcpend", CommandMotion},
                {"m2cfade", CommandMotion},
                {"m2spline_s", CommandMotion},
                {"m2spline_r", CommandMotion},
                {"m2rot", CommandMotion},
                {"m2rotc", CommandMotion},
                {"m2scale", CommandMotion},
                {"m2pend", CommandMotion},
                {"m2ascale1", CommandMotion},
                {"m2ascale2", CommandMotion},
                {"m2ascale3", CommandMotion},
                {"m2ascale1p", CommandMotion},
                {"m2ascale2p", CommandMotion},
                {"m2ascale3p", CommandMotion},
            };

            // Table for camera types, searched by CommandCs2Camera.
            CameraCommands = new Dictionary<string, NovelCommandDelegate>
            {
                  {"stop", CommandStop},
                  {"delay", CommandDelay},
                  { "pos", CommandMotion},
                  { "scale", CommandMotion},
                  { "rot", CommandMotion},
                  { "disp", CommandMotion},
                  { "move", CommandMotion},
                  { "amove1", CommandMotion},
                  { "amove2", CommandMotion},
                  { "amove3", CommandMotion},
                  { "arc", CommandMotion},
                  { "quake", CommandMotion},
                  { "shake", CommandMotion},
                  { "spline", CommandMotion},
                  { "mcquake", CommandMotion},
                  { "mcshake", CommandMotion},
                  { "mcspline", CommandMotion},
                  { "mcmove", CommandMotion},
                  { "mcmovest", CommandMotion},
                  { "mcarc", CommandMotion},
                  { "m2arc", CommandMotion},
                  { "m2move", CommandMotion},
                  { "m2quake", CommandMotion},
                  { "m2spline", CommandMotion},
                  { "m2shake", CommandMotion},
                  { "m2amove1", CommandMotion},
                  { "m2amove2", CommandMotion},
                  { "m2amove3", CommandMotion},
                  { "m2amove1p", CommandMotion},
                  { "m2amove2p", CommandMotion},
                  { "m2amove3p", CommandMotion},
                  { "m2splinep", CommandMotion},
                  { "mscale", CommandMotion},
                  { "spline_s", CommandMotion},
                  { "mrot", CommandMotion},
                  { "spline_r", CommandMotion},
                  { "pend", CommandMotion},
                  { "ascale1", CommandMotion},
                  { "ascale2", CommandMotion},
                  { "ascale3", CommandMotion},
                  { "arot1", CommandMotion},
                  { "arot2", CommandMotion},
                  { "arot3", CommandMotion},
                  { "mcrot", CommandMotion},
                  { "mcscalecos", CommandMotion},
                  { "mcscalesin", CommandMotion},
                  { "mcspline_r", CommandMotion},
                  { "mcspline_s", CommandMotion},
                  { "mcpend", CommandMotion},
                  { "m2spline_s", CommandMotion},
                  { "m2spline_r", CommandMotion},
                  { "m2rot", CommandMotion},
                  { "m2rotc", CommandMotion},
                  { "m2scale", CommandMotion},
                  { "m2pend", CommandMotion},
                  { "m2ascale1", CommandMotion},
                  { "m2ascale2", CommandMotion},
                  { "m2ascale3", CommandMotion},
                  { "m2ascale1p", CommandMotion},
                  { "m2ascale2p", CommandMotion},
                  { "m2ascale3p", CommandMotion},
            };
        }

        /// <summary>
        ///     PlaneKeyキーから値を取得
        /// </summary>
        private string GetPlaneKeyParam(string key)
        {
            // The key's last space-separated token is parsed as a plane number and must lie in [0,
            // cs2Data.PlaneCount). Otherwise null is returned, and callers pass that null on to
            // their controllers or skip on it.
            int pictureNo = GetPlaneKeyIndex(key);
            if (pictureNo < 0 || pictureNo >= cs2Data.PlaneCount)
            {
                return null;
            }

            var keyParam = "";
            var pictureKeyString = "";
            // The manager that turns the number into a key string depends on graphicType. Mpl and
            // Fmpl both use emotePlaneManager and differ only by the boolean flag. Any type not
            // listed falls back to planeManager.
            switch (graphicType)
            {
                case GraphicType.Pl:
                    pictureKeyString = planeManager.GetKeyString(pictureNo);
                    break;
                case GraphicType.Epl:
                    pictureKeyString = efkPlaneManager.GetKeyString(pictureNo);
                    break;
                case GraphicType.Mpl:
                    pictureKeyString = emotePlaneManager.GetKeyString(pictureNo, false);
                    break;
                case GraphicType.Fmpl:
                    pictureKeyString = emotePlaneManager.GetKeyString(pictureNo, true);
                    break;
                default:
                    pictureKeyString = planeManager.GetKeyString(pictureNo);
                    break;
            }
            keyParam = pictureKeyString;
            return keyParam;
        }

        /// <summary>
        ///     PlaneKeyキーから値を取得(複数)
        /// </summary>
        private string[] GetPlaneKeyParam()
        {
            // Resolves every entry of keys at build time, one result per key, in the same order.
            // Out-of-range entries become null elements rather than being dropped.
            string[] results = new string[keys.Length];

            for(int i=0; i < keys.Length; i++)
            {
                results[i] = GetPlaneKeyParam(keys[i]);
            }

            return results;
        }

        /// <summary>
        ///     PlaneKeyキーから値を取得
        /// </summary>
        private string GetPlaneKeyParam(int index)
        {
            // Resolves keys[index] without a bounds check, so it requires keys to hold at least
            // index+1 entries.
            return GetPlaneKeyParam(keys[index]);
        }

        /// <summary>
        ///     Planeキーから番号を取得
        /// </summary>
        private int GetPlaneKeyIndex(string key)
        {
            if (key == null)
            {
                return -1;
            }

            // Only the trailing token counts. A bare "3" and a resolved key such as "<type> 3"
            // both give 3, which lets the Actions call this on keys that were already resolved.
            var keyList = key.Split(' ');
            if (keyList.Length == 0)
            {
                return -1;
            }

            // GetParamInt is given -1 as its fallback, so a token that does not evaluate reads as
            // -1. Callers treat any negative result as "no plane".
            return SingletonClass<VariableData>.Instance.GetParamInt(-1, keyList[keyList.Length - 1]);
        }

        /// <summary>
        ///     Graphicキーから値を取得
        /// </summary>
        private string[] GetGraphicKeyParam(GraphicType graphicType)
        {
            // An empty key set gives null, not an empty array. The Actions in CommandBlur,
            // CommandMode and CommandTone iterate this result directly.
            if (keys.Length == 0)
            {
                return null;
            }

            // One resolved graphic key per entry of keys, produced at build time. Unlike
            // GetConvertKeyList, invalid entries stay as null slots instead of being removed.
            string[] results = new string[keys.Length];

            for (int i = 0; i < keys.Length; i++)
            {
                results[i] = GetGraphicKeyParam(graphicType, keys[i]);
            }

            return results;
        }

        private string GetGraphicKeyParam(GraphicType graphicType, int index)
        {
            // An out-of-range index gives null, so this overload is safe to call when keys is
            // empty.
            if (index < 0 || index >= keys.Length)
            {
                return null;
            }

            return GetGraphicKeyParam(graphicType, keys[index]);
        }

        /// <summary>
        ///     Graphicキーから値を取得
        /// </summary>
        private string GetGraphicKeyParam(GraphicType graphicType, string key)
        {
            // The key is evaluated as an integer with -1 as the fallback. Only results in [0,
            // cs2Data.GraphicCount) are mapped to a manager key string; anything else gives null.
            var index = SingletonClass<VariableData>.Instance.GetParamInt(-1, key);
            if (index < 0 || index >= cs2Data.GraphicCount)
            {
                return null;
            }

            return graphicManager.GetKeyString(graphicType, index);
        }

        private List<string> GetConvertKeyList()
        {
            // Uses the current field values, so it is only meaningful while building a model,
            // before another QueueCommand call changes them.
            return GetConvertKeyList(graphicType, keys);
        }

        /// <summary>
        /// Evaluates each key expression with VariableData and keeps only those that succeed with
        /// no error text and an integer result. That integer is passed as text to
        /// graphicManager.GetKeyString for the given type. Failing keys are dropped silently, so
        /// the result can be shorter than the input or empty. Because most Actions call this when
        /// they run, variables inside the key expressions take the values they hold at execution
        /// time, not at queue time.
        /// </summary>
        private List<string> GetConvertKeyList(GraphicType type, string[] keys)
        {
            var variableData = SingletonClass<VariableData>.Instance;
            List<string> keyList = new List<string>();
            foreach (var key in keys)
            {
                // CalcExpression must return true and leave error empty. Either condition alone is
                // not enough to accept the key.
                if (variableData.CalcExpression(key, out var error))
                {
                    if (string.IsNullOrEmpty(error))
                    {
                        // The result is read from variableData.Data.ResultValue, which the
                        // CalcExpression call just above has filled. Keep the two calls adjacent.
                        if (variableData.Data.ResultValue.GetInt(out var index))
                        {
                            keyList.Add(graphicManager.GetKeyString(type, index.ToString()));
                        }
                    }
                }
            }

            return keyList;
        }

        /// <summary>
        /// Entry point. param[0] is never read here; keys come from param[1], and the operation
        /// from param[1] or param[2]. Example: for a graphic type, [cmd, "3", "bg01", "100", "200"]
        /// gives keys from "3" and this.param ["bg01", "100", "200"] with paramLength 3. "bg01" is
        /// in neither the shared nor the graphic table, and its first character is not a digit or
        /// '$', so it ends in CommandLoad.
        /// </summary>
        public NovelCommandModel QueueCommand(GraphicType graphicType, string[] param)
        {
            NovelCommandModel command = null;

            // The novel command reference is refreshed from cs2Player on every call. The Actions
            // read NovelCommand.IsPlayModeJump through this field when they run.
            NovelCommand = cs2Player.novelCommand;
            this.graphicType = graphicType;
            // A line with only the command name (zero or one element) clears every object of the
            // type.
            if (param.Length <= 1)
            {
                //(P1)=全体
                return CommandGraphicAllClear();
            }

            //第１引数が操作コマンドなら全体を操作になる＝キー指定省略
            int index;
            // When param[1] is itself an operation name, the key is omitted and the command
            // applies to every id of the type.
            if (IsCommand(param[1]))
            {
                //全体
                var maxId = graphicType.MaxCount();
                // Generates the ids "0" up to MaxCount-1 as key expressions. For example, a
                // MaxCount of 4 gives "0", "1", "2" and "3". They are resolved later like any
                // written key.
                keys = new string[maxId];

                for (int id = 0; id < maxId; id++)
                {
                    keys[id] = id.ToString();
                }

                index = 1;
            }
            else
            {
                //(P1)=キー
                keys = NormalizeKey(param[1]).ToArray();
                // With a key but no operation, the objects for those keys are cleared. If the key
                // normalises to nothing, no model is produced.
                if (param.Length <= 2)
                {
                    //(P2)未定義=座標指定以降のコマンドを削除
                    if (keys.Length != 0)
                    {
                        return CommandGraphicClear();
                    }

                    return null;
                }

                index = 2;
            }

            // this.param starts at the operation, so param[0] is the operation name and its
            // arguments follow. paramLength is kept in step because many handlers bound their
            // reads on it rather than on param.Length.
            this.param = new string[param.Length - index];
            paramLength = this.param.Length;
            Array.Copy(param, index, this.param, 0, paramLength);
            // The shared table is tried before any type-specific one, so a name present in both,
            // such as one of the "m2" entries, always goes to the shared handler.
            if (TryGetCommand(param[index]))
            {
                CallCommand(NovelCommand, this.param, out command);
                return command;
            }

            // The camera check comes first, then graphic, effect plane and emote plane. Anything
            // that matches none of them is treated as a plain plane.
            if (graphicType.IsCamera())
            {
                return CommandCs2Camera();
            }

            if (graphicType.IsGraphic())
            {
                return CommandGraphic();
            }

            if (graphicType.IsEfkPlane())
            {
                return CommandEfkPlane();
            }

            if (graphicType.IsEmotePlane())
            {
                return CommandEmotePlane();
            }

            return CommandPlane();
        }

        /// <summary>
        /// Builds a model that clears every object of the current type. What exactly it clears
        /// depends on the type branch taken below.
        /// </summary>
        private NovelCommandModel CommandGraphicAllClear()
        {
            var model = CreateModel();
            // The switch statements in this and the following methods have only a default arm, so
            // every camera type takes the same path. In this branch the Action clears both the 2D
            // and the 3D camera controllers.
            if (graphicType.IsCamera())
            {
                switch (graphicType)
                {
                    default:
                        model.Action = () =>
                        {
                            cameraController2D.CommandClearAll();
                            cameraController3D.CommandClearAll();
                        };
                        break;
                }
            }
            else if (graphicType.IsGraphic())
            {
                // graphicType is captured in a local because the field may hold another type when
                // the Action runs.
                var gtype = graphicType;
                model.Action = () =>
                {
                    //全ての画像を強制開放
                    graphicController.CommandClearAll(gtype);
                    // Face graphics are also shown in the message window. After the controller
                    // clear, each face key of the type is removed there by its referenceId, and
                    // setFace is lowered.
                    if (gtype.IsFace())
                    {
                        //メッセージウインドウのキャラクタも開放
                        foreach (var key in graphicManager.GetTypeKeys(gtype))
                        {
                            var graphic = graphicManager[key];
                            cs2Data.messageWindow.ClearFace(graphic.referenceId);
                        }

                        cs2Data.setFace = false;
                    }
                };
            }
            else if (graphicType.IsEfkPlane())
            {
                switch (graphicType)
                {
                    default:
                        model.Action = () =>
                        {
                            // Copies the effect plane manager's current keys into the keys field
                            // when the Action runs, and resets exactly that set. Planes created
                            // after this point are not included.
                            var count = efkPlaneManager.Keys.Count;
                            keys = new string[count];
                            efkPlaneManager.Keys.CopyTo(keys, 0);
                            cs2Data.ResetEfkPlane(keys);
                        };
                        break;
                }
            }
            else if (graphicType.IsEmotePlane())
            {
                var gtype = graphicType;
                model.Action = () =>
                {
                    // Mpl selects the emote key group with flag false; every other emote plane
                    // type uses flag true. This matches the Mpl/Fmpl split in GetPlaneKeyParam.
                    var key = gtype == GraphicType.Mpl ? false : true;
                    var list = emotePlaneManager.GetTypeKeys(key);
                    var count = list.Count;
                    keys = new string[count];
                    for(int i=0; i < list.Count; i++)
                    {
                        keys[i] = list[i];
                    }
                    cs2Data.ResetEmotePlane(keys);
                };
            }
            else
            {
                // Plain planes are reset using every key the plane manager holds at run time.
                model.Action = () =>
                {
                    var count = planeManager.Keys.Count;
                    keys = new string[count];
                    planeManager.Keys.CopyTo(keys, 0);
                    cs2Data.ResetPlane(keys);
                };
            }

            return model;
        }

        private NovelCommandModel CommandGraphicClear()
        {
            var model = CreateModel();
            // keys are copied at build time, so the Action clears the targets of this command even
            // if keys changes before it runs.
            string[] keylist = new string[keys.Length];
            keys.CopyTo(keylist, 0);
            var gtype = graphicType;

            if (graphicType.IsCamera())
            {
                switch (graphicType)
                {
                    default:
                        model.Action = () =>
                        {
                            var keys = GetConvertKeyList(gtype, keylist).ToArray();
                            foreach (var key in keys)
                            {
                                // Each resolved camera key is sent to the 2D or 3D controller
                                // according to GetCameraType. A key of any other camera type is
                                // skipped.
                                switch (GetCameraType(key))
                                {
                                    case CameraType.Camera2D:
                                        cameraController2D.CommandClear(key);
                                        break;
                                    case CameraType.Camera3D:
                                        cameraController3D.CommandClear(key);
                                        break;
                                }
                            }
                        };
                        break;
                }
            }
            else if (graphicType.IsGraphic())
            {
                var type = graphicType;
                model.Action = () =>
                {
                    var keys = GetConvertKeyList(gtype, keylist).ToArray();
                    graphicController.CommandClear(keys);
                    // For face graphics, the resolved keys are also removed from the message
                    // window, and setFace is cleared, as in the all-clear path.
                    if (type.IsFace())
                    {
                        //メッセージウインドウのキャラクタも開放
                        foreach (var key in keys)
                        {
                            var graphic = graphicManager[key];
                            cs2Data.messageWindow.ClearFace(graphic.referenceId);
                        }

                        cs2Data.setFace = false;
                    }

                    // Clearing a Cg graphic while the tone table is enabled also resets the
                    // current tone, so later tone lookups start from the default again.
                    if (cs2Data.enableToneTable && gtype == GraphicType.Cg)
                    {
                        cs2Data.ResetCurrentTone();
                    }
                };
            }
            else if (graphicType.IsEfkPlane())
            {
                switch (graphicType)
                {
                    default:
                        model.Action = () =>
                        {
                            var keys = GetConvertKeyList(gtype, keylist).ToArray();
                            cs2Data.ResetEfkPlane(keys);
                        };
                        break;
                }
            }
            else if (graphicType.IsEmotePlane())
            {
                switch (graphicType)
                {
                    default:
                        model.Action = () =>
                        {
                            var keys = GetConvertKeyList(gtype, keylist).ToArray();
                            cs2Data.ResetEmotePlane(keys);
                        };
                        break;
                }
            }
            else
            {
                model.Action = () =>
                {
                    var keys = GetConvertKeyList(gtype, keylist).ToArray();
                    cs2Data.ResetPlane(keys);
                };
            }

            return model;
        }

        /// <summary>
        ///     Graphicコマンド処理
        /// </summary>
        private NovelCommandModel CommandGraphic()
        {
            NovelCommandModel command = null;
            // Order of resolution: the graphic table, then the shared table, then a colour value,
            // and finally a file load. Any operation that is neither a known name nor a number
            // therefore becomes a file name.
            var operation = param[0];

            if (TryGetGraphicCommand(operation))
            {
                CallCommand(NovelCommand, param, out command);
                return command;
            }

            if (TryGetCommand(operation))
            {
                CallCommand(NovelCommand, param, out command);
                return command;
            }

            // The operation is treated as a colour only when it starts with '$' or a decimal
            // digit. An empty operation skips this test and goes to CommandLoad with an empty file
            // name.
            bool colorIndex = false;
            if (operation.Length > 0)
            {
                if (operation[0] == '$')
                {
                    colorIndex = true;
                }
                else if (operation[0] >= '0' && operation[0] <= '9')
                {
                    colorIndex = true;
                }
            }

            if (colorIndex)
            {
                // The colour is evaluated with 0 as the fallback and then cast to uint. It is used
                // only when VariableData.IsOK reports success; otherwise the text falls through to
                // the file-load path.
                var argColor = (uint)SingletonClass<VariableData>.Instance.GetParamInt(0, operation);
                if (SingletonClass<VariableData>.Instance.IsOK)
                {
                    return CommandColorImage(argColor);
                }
            }

            return CommandLoad();
        }

        /// <summary>
        ///     Planeコマンド処理
        /// </summary>
        private NovelCommandModel CommandPlane()
        {
            NovelCommandModel command = null;
            var operation = param[0];
            if (TryGetPlaneCommand(operation))
            {
                CallCommand(NovelCommand, param, out command);
                return command;
            }

            if (TryGetCommand(operation))
            {
                CallCommand(NovelCommand, param, out command);
                return command;
            }

            // The operation is evaluated as a number. If evaluation fails, no model is returned
            // and the line does nothing.
            var argColor = (uint)SingletonClass<VariableData>.Instance.GetParamInt(0, operation);
            if (SingletonClass<VariableData>.Instance.IsOK)
            {
                //Plane作成
                if (cs2Data.IsHex(operation))
                {
                    // A hex-formatted operation is a colour fill. Any other number is taken as the
                    // width of a new plane, which CommandCreatePlane reads from param[0].
                    return CommandColorPlane(argColor);
                }

                return CommandCreatePlane();
            }

            // Reached only when the operation is neither in a table nor a valid number, so command
            // is still null here.
            return command;
        }

        /// <summary>
        ///     CS2Cameraコマンド処理
        /// </summary>
        private NovelCommandModel CommandCs2Camera()
        {
            NovelCommandModel command = null;
            var operation = param[0];

            // A camera operation missing from both the camera table and the shared table produces
            // no model.
            if (TryGetCameraCommand(operation))
            {
                CallCommand(NovelCommand, param, out command);
                return command;
            }

            if (TryGetCommand(operation))
            {
                CallCommand(NovelCommand, param, out command);
                return command;
            }

            return command;
        }

        /// <summary>
        ///     Efk_Planeコマンド処理
        /// </summary>
        private NovelCommandModel CommandEfkPlane()
        {
            NovelCommandModel command = null;
            var operation = param[0];
            // Effect planes use the plane table. An operation that is not found there or in the
            // shared table is treated as an effect file name.
            if (TryGetPlaneCommand(operation))
            {
                CallCommand(NovelCommand, param, out command);
                return command;
            }

            if (TryGetCommand(operation))
            {
                CallCommand(NovelCommand, param, out command);
                return command;
            }

            return CommandLoadEfk();
        }

        /// <summary>
        ///     Emote_Planeコマンド処理
        /// </summary>
        private NovelCommandModel CommandEmotePlane()
        {
            NovelCommandModel command = null;
            var operation = param[0];
            if (TryGetPlaneCommand(operation))
            {
                CallCommand(NovelCommand, param, out command);
                return command;
            }

            if (TryGetCommand(operation))
            {
                CallCommand(NovelCommand, param, out command);
                return command;
            }

            return CommandLoadEmote();
        }

        public NovelCommandModel CommandDelay()
        {
            return null;
        }

        public NovelCommandModel CommandGet()
        {
            return null;
        }

        /// <summary>
        ///     操作する画像をコピー
        /// </summary>
        public NovelCommandModel CommandClone()
        {
            // Source object given as type text in param[1] and bank number in param[2], which
            // defaults to 0. They are joined as "type bank" to form the manager key.
            var srctype = GetStringParam(1);
            var srcbank = GetIntParam(2, 0);
            var typeNo = graphicType;
            string key;
            if (typeNo.IsPlane())
            {
                // The destination is the first key only, resolved at build time, unlike the
                // handlers that resolve in their Action.
                key = GetPlaneKeyParam(0);
            }
            else
            {
                key = GetGraphicKeyParam(typeNo, 0);
            }

            var model = CreateModel();

            model.Action = () =>
            {
                string cKey;
                if (typeNo.IsPlane())
                {
                    // For planes, nothing happens if the source key is missing from planeManager.
                    // Otherwise the copying is left to cs2Data.ClonePlane.
                    cKey = $"{srctype} {srcbank}";
                    if (!planeManager.ContainsKey(cKey))
                    {
                        return;
                    }

                    cs2Data.ClonePlane(key, cKey);
                    return;
                }

                cKey = $"{srctype} {srcbank}";

                CsGraphic src = graphicManager[cKey];
                CsGraphic dst = graphicManager[key];
                if (src == null || dst == null)
                {
                    return;
                }

                // The destination keeps its own depth. Only the anchor's x and y come from the
                // source status; z is restored after the copy.
                var posZ = dst.Status.Anchor.z;
                dst.Status.Copy(src.Status);
                dst.Status.Anchor = new Vector3(dst.Status.Anchor.x, dst.Status.Anchor.y, posZ);
                // The image is reloaded only when the source has a file name, so a source with no
                // file copies just its status.
                if (!string.IsNullOrEmpty(src.GetFilename()))
                {
                    graphicController.CommandLoad(key, src.GetFilename());
                }
            };

            return model;
        }

        /// <summary>
        ///     画像読み込み処理
        /// </summary>
        public NovelCommandModel CommandLoad()
        {
            string s_planeKey = null;
            ImageFlipAttribute attribute = null;
            var gtype = graphicType;
            string[] keylist = new string[keys.Length];
            keys.CopyTo(keylist, 0);
            // The operation is the file name. A leading '@' means the file is not added to
            // imageRegistTable; the '@' is stripped before use.
            var orgFileName = param[0];
            var regist = true;

            if (!string.IsNullOrEmpty(orgFileName))
            {
                if (orgFileName[0] == '@')
                {
                    regist = false;
                    orgFileName = orgFileName.Substring(1);
                }
            }

            //反転フラグチェック
            var flipIndex = -1;
            // The first argument starting with a backslash is the flip flag. Only arguments before
            // it count as position and plane arguments.
            for (var index = 0; index < paramLength; index++)
            {
                if (param[index][0] != '\\')
                {
                    continue;
                }

                flipIndex = index;
                break;
            }

            //座標補正インデックス
            int posEndIndex = paramLength - 1;
            // posEndIndex is the last argument index available for position data. For example,
            // [file, "100", "200", "\\h"] has its flag at 3, giving posEndIndex 2.
            if (flipIndex != -1)
            {
                //反転フラグがあれば反転フラグより前までが座標指定
                posEndIndex = flipIndex - 1;
            }

            //座標補正
            string[] spos = null;
            if (posEndIndex > 0)
            {
                // Up to three position values are collected into a "pos" motion string. For
                // example, [file, "100", "200", "5", "2"] with no flag gives posEndIndex 4, spos
                // "pos 100 200 5" and plane key "2". The earlier flagged example yields only "pos
                // 100 200" and no plane key.
                if (posEndIndex >= 3)
                {
                    spos = new string[4];
                    spos[1] = param[1];
                    spos[2] = param[2];
                    spos[3] = param[3];
                }
                else if (posEndIndex >= 2)
                {
                    spos = new string[3];
                    spos[1] = param[1];
                    spos[2] = param[2];
                }
                else if (posEndIndex >= 1)
                {
                    spos = new string[2];
                    spos[1] = param[1];
                }

                if (spos != null)
                {
                    spos[0] = "pos";
                }

                // The plane key is param[4] when present, else param[3]. With exactly four
                // arguments after the file, param[3] is used both as the third position value and
                // as the plane key.
                if (posEndIndex >= 4)
                {
                    s_planeKey = param[4];
                }
                else if (posEndIndex >= 3)
                {
                    s_planeKey = param[3];
                }
            }

            //反転フラグ解析
            if (flipIndex != -1)
            {
                attribute = new ImageFlipAttribute();
                // If the flag text cannot be parsed, the load goes ahead without any flip
                // attribute.
                if (!attribute.Set(param[flipIndex]))
                {
                    attribute = null;
                }
            }

            var model = CreateModel();
            model.Action = () =>
            {
                // Only the first resolved key is loaded. The key and file name are resolved when
                // the Action runs, so string variables in the name take their current values.
                var key = GetConvertKeyList(gtype, keylist).ToArray()[0];
                // Variables in the file name are expanded here. The localisation call on the next
                // line receives the expanded name.
                var fileName = SingletonClass<GlobalData>.Instance.stringVariable.Convert(orgFileName);
                SingletonClass<LocalizePathManager>.Instance.ConvertFileName(fileName);

                string linkPlaneKey = null;
                if (s_planeKey != null)
                {
                    if (s_planeKey != "@")
                    {
                        // The plane key text is evaluated as a plane number, defaulting to 0. "@"
                        // means no plane link at all.
                        var index = GetIntParam(s_planeKey, 0);
                        linkPlaneKey = graphicManager.GetKeyString(GraphicType.Pl, index);
                    }
                }

                var isUpdateTone = false;
                var tone = new Color32();
                // When the tone table is enabled and lists this file, its tone is applied below,
                // but only if the loaded graphic's enableAutoTone is set.
                if (cs2Data.enableToneTable)
                {
                    if (cs2Data.bgToneTable.GetFromFile(fileName, out tone))
                    {
                        isUpdateTone = true;
                    }
                }

                // The file is registered after key and name conversion, so the table receives the
                // expanded name rather than the script text.
                if (regist)
                {
                    cs2Data.imageRegistTable.RegistFile(fileName);
                }

                // In jump mode the image is preloaded, and position, tone and plane link are
                // preset rather than applied through the normal load path.
                if (NovelCommand.IsPlayModeJump)
                {
                    graphicController.CommandPreLoad(key, fileName, attribute);

                    //座標補正
                    if (spos != null)
                    {
                        var motionPrm = string.Join(" ", spos);
                        graphicController.CommandMotion(key, motionPrm);
                    }

                    //色調補正
                    if (isUpdateTone)
                    {
                        if (graphicManager[key].enableAutoTone)
                        {
                            // Tone table values are percentages, divided by 100. For example, (80,
                            // 80, 100, 100) becomes Color(0.8, 0.8, 1, 1). It is applied to every
                            // Cg graphic and every emote plane in the flag-false group, not just
                            // the loaded image.
                            var dtone = new Color(tone.r / 100f, tone.g / 100f, tone.b / 100f, tone.a / 100f);
                            //背景自動は背景と顔のみ
                            foreach (var cgKey in graphicManager.GetTypeKeys(GraphicType.Cg))
                            {
                                graphicController.CommandPreTone(cgKey, dtone);
                            }

                            //自動口パクスプライトを処理
                            foreach (var cgKey in emotePlaneManager.GetTypeKeys(false))
                            {
                                emotePlaneController.CommandPreTone(cgKey, dtone);
                            }

                            //古いバージョン用に保持
                            cs2Data.currentTone = tone;
                        }
                    }

                    //Planeリンク
                    if (linkPlaneKey != null)
                    {
                        // In jump mode the plane link is only preset on the graphic; the normal
                        // path calls SetLinkPlane instead.
                        graphicManager[key].PresetLinkPlane(linkPlaneKey);
                    }
                }
                else
                {
                    // The status is read after the load, so cgo reflects the newly loaded object.
                    graphicController.CommandLoad(key, fileName, attribute);
                    var cgo = graphicManager[key];
                    //初期座標を顔アニメ刺激位置動作設定に置き換える
                    if (gtype.IsFace())
                    {
                        // Face graphics take the position values as a motion on the object itself.
                        // Without them, x and y are reset to 0 and the current z is kept. Face
                        // loads do not apply tone or plane links.
                        if (spos != null)
                        {
                            cgo.SetMotion(spos);
                        }
                        else
                        {
                            cgo.GetUpdatePosition(out var pos);
                            pos.x = 0;
                            pos.y = 0;
                            cgo.SetStatusPosition(pos);
                        }

                        // The face is attached to the message window, and setFace marks that one
                        // is shown. The clear paths lower this flag again.
                        cs2Data.messageWindow.SetFace(cgo.referenceId, cgo, false);
                        cs2Data.setFace = true;
                    }
                    else
                    {
                        //座標補正
                        if (spos != null)
                        {
                            var motionPrm = string.Join(" ", spos);
                            graphicController.CommandMotion(key, motionPrm);
                        }

                        //色調補正
                        if (isUpdateTone)
                        {
                            if (cgo.enableAutoTone)
                            {
                                var dtone = new Color(tone.r / 100f, tone.g / 100f, tone.b / 100f, tone.a / 100f);
                                //背景自動は背景と顔のみ
                                foreach (var cgKey in graphicManager.GetTypeKeys(GraphicType.Cg))
                                {
                                    graphicController.CommandPreTone(cgKey, dtone);
                                }

                                //自動口パクスプライトを処理
                                foreach (var cgKey in emotePlaneManager.GetTypeKeys(false))
                                {
                                    emotePlaneController.CommandPreTone(cgKey, dtone);
                                }

                                //古いバージョン用に保持
                                cs2Data.currentTone = tone;
                            }
                        }

                        //Planeリンク
                        if (linkPlaneKey != null)
                        {
                            cgo.SetLinkPlane(linkPlaneKey);
                        }
                    }
                }

                //自動口パク更新
                if (gtype == GraphicType.Cg)
                {
                    // Any Cg load marks the image as updated, whichever branch ran.
                    cs2Data.updateImage = true;
                }
            };

            // The registered file entry uses the script name after '@' stripping but before
            // variable expansion.
            model.AddFile("IMAGE", orgFileName);

            return model;
        }

        public NovelCommandModel CommandColorImage(uint color)
        {
            // The target key and the default size come from the first key at build time. The size
            // starts as the size of the plane the graphic is linked to.
            var key = GetGraphicKeyParam(graphicType, 0);
            var size = graphicManager[key].GetLinkPlaneSize();
            var col = new Color32();
            // Bytes from low to high are read as r, g, b, a. For example, 0x11223344 gives r 0x44,
            // g 0x33, b 0x22, a 0x11. CommandColorPlane reads the same value with r and b swapped.
            col.r = (byte)(color & 0xff);
            col.g = (byte)((color & 0xff00) >> 8);
            col.b = (byte)((color & 0xff0000) >> 16);
            col.a = (byte)((color & 0xff000000) >> 24);

            // Width and height are taken from param[1] and param[2] when present. If a value
            // cannot be read, the linked plane's size is kept.
            if (paramLength > 1)
            {
                size.x = GetIntParam(1, (int)size.x);
            }

            if (paramLength > 2)
            {
                size.y = GetIntParam(2, (int)size.y);
            }

            string planeKey = null;
            // The plane key is in param[4] when five or more arguments are given, else in
            // param[3]. With three or fewer arguments no link is set.
            if (paramLength > 4)
            {
                planeKey = GetPlaneKeyParam(param[4]);
            }
            else if (paramLength > 3)
            {
                planeKey = GetPlaneKeyParam(param[3]);
            }

            var model = CreateModel();
            model.Action = () =>
            {
                graphicController.CommandColorBox(key, col, size);
                if (planeKey != null)
                {
                    graphicManager[key].SetLinkPlane(planeKey);
                }
            };

            return model;
        }

        /// <summary>
        ///     エフェクト画像読み込み処理
        /// </summary>
        public NovelCommandModel CommandLoadEfk()
        {
            var gtype = graphicType;
            // The effect key is resolved at build time through graphicManager for the effect type.
            // The Action then parses its trailing number as the picture index.
            var key = GetGraphicKeyParam(gtype, 0);
            var fileName = param[0];
            // A non-zero second argument means the effect loops. The third argument is a speed
            // percentage: the default 100 gives 1.0, and 150 gives 1.5.
            var loop = GetIntParam(1, 0) != 0;
            var speedVal = GetIntParam(2, 100);
            var speed = speedVal * 0.01f;

            var model = CreateModel();
            model.Action = () =>
            {
                var pictureNo = GetPlaneKeyIndex(key);
                // In jump mode only looping effects are loaded, so one-shot effects are skipped
                // while jumping. The speed is still set in both modes, even when nothing was
                // loaded.
                if (NovelCommand.IsPlayModeJump)
                {
                    if (loop)
                    {
                        eplPlaneController.CommandLoad(key, fileName, loop, pictureNo);
                    }
                }
                else
                {
                    //ファイル読み込み
                    eplPlaneController.CommandLoad(key, fileName, loop, pictureNo);
                }

                //スピード指定
                eplPlaneController.CommandSpeed(key, speed);
            };

            return model;
        }

        public NovelCommandModel CommandLoadEmote()
        {
            var gtype = graphicType;
            string[] keylist = new string[keys.Length];
            keys.CopyTo(keylist, 0);

            var planeKey = GetPlaneKeyParam(0);
            var fileName = param[0];

            //座標補正
            int posEndIndex = paramLength - 1;
            // Position arguments are gathered into a "pos" motion string, as in CommandLoad but
            // without a flip flag or plane key. For example, [file, "10", "20"] gives "pos 10 20".
            string[] spos = null;
            if (posEndIndex > 0)
            {
                if (posEndIndex >= 3)
                {
                    spos = new string[4];
                    spos[1] = param[1];
                    spos[2] = param[2];
                    spos[3] = param[3];
                }
                else if (posEndIndex >= 2)
                {
                    spos = new string[3];
                    spos[1] = param[1];
                    spos[2] = param[2];
                }
                else if (posEndIndex >= 1)
                {
                    spos = new string[2];
                    spos[1] = param[1];
                }

                if (spos != null)
                {
                    spos[0] = "pos";
                }
            }

            var model = CreateModel();
            model.Action = () =>
            {
                // Only the first resolved key is used, resolved when the Action runs. An empty
                // resolution has no element to take.
                var key = GetConvertKeyList(gtype, keylist).ToArray()[0];

                // In jump mode the emote is preloaded, and the position and current tone are
                // applied without any fade handling.
                if (NovelCommand.IsPlayModeJump)
                {
                    //自動口パク更新中に事前ロード
                    var realfileName = SingletonClass<GlobalData>.Instance.stringVariable.Convert(fileName);
                    emotePlaneController.CommandPreLoad(key, realfileName);

                    //座標補正
                    if (spos != null)
                    {
                        var motionPrm = string.Join(" ", spos);
                        emotePlaneController.CommandMotion(key, motionPrm);
                    }

                    emotePlaneController.CommandPreTone(key, cs2Data.GetCurrentTone());
                }
                else
                {
                    var realfileName = SingletonClass<GlobalData>.Instance.stringVariable.Convert(fileName);
                    // Fmpl emotes have their status cleared before loading, so nothing from the
                    // previous status carries over.
                    if (gtype == GraphicType.Fmpl)
                    {
                        emotePlaneManager[key]?.ClearStatus();
                    }
                    emotePlaneController.CommandLoad(key, realfileName);

                    //standコマンドはキャンセルさせない
                    if (!cs2Data.globalMotionManager.isExecOneshot() && !cs2Player.isFadeEmote)
                    {
                        // Fade tracking on cs2Player starts only when no one-shot global motion is
                        // running and no emote fade is already tracked. A positive frame count
                        // from the controller is stored together with the flag.
                        var frame = emotePlaneController.CommandIsFade(key);
                        if (frame > 0)
                        {
                            cs2Player.isFadeEmote = true;
                            cs2Player.frameFadeEmote = frame;
                        }
                    }

                    //座標補正
                    if (spos != null)
                    {
                        string motionPrm = string.Join(" ", spos);
                        emotePlaneController.CommandMotion(key, motionPrm);
                    }

                    // Emotes other than Fmpl receive the current tone when they allow automatic
                    // tone. Fmpl emotes are instead positioned and masked for the face area, and
                    // setFace is raised.
                    if (gtype != GraphicType.Fmpl)
                    {
                        var emotePlane = emotePlaneManager[key];
                        if (emotePlane != null)
                        {
                            if (emotePlane.enableAutoTone)
                            {
                                emotePlaneController.CommandPreTone(key, cs2Data.GetCurrentTone());
                            }
                        }
                    }
                    else
                    {
                        cs2Player.AdjustFaceMplPosition(key);
                        cs2Player.SetFaceMplMaskArea(key);
                        cs2Data.setFace = true;
                    }

                    //自動口パク更新
                    if (cs2Data.autoFaceMode)
                    {
                        // The image update flag is raised only in auto face mode, whatever the
                        // emote type.
                        cs2Data.updateImage = true;
                    }
                }
            };

            return model;
        }

        public NovelCommandModel CommandDef()
        {
            return null;
        }

        /// <summary>
        ///     ブラー設定
        /// </summary>
        public NovelCommandModel CommandBlur()
        {
            // Only graphic types have blur; other types produce no model.
            if (!graphicType.IsGraphic())
            {
                return null;
            }

            string[] keys = GetGraphicKeyParam(graphicType);
            float level = 1f;
            // The level is 1 when no argument follows. When an argument is given, it is parsed
            // with 0 as the fallback, so an unreadable level becomes 0.
            if (paramLength >= 2)
            {
                level = GetIntParam(1, 0);
            }

            var model = CreateModel();
            model.Action = () =>
            {
                foreach (var key in keys)
                {
                    graphicController.CommandBlur(key, level);
                }
            };

            return model;
        }

        /// <summary>
        ///     エフェクト設定
        /// </summary>
        public NovelCommandModel CommandMode()
        {
            var modeEmote = false;
            var modePlane = false;
            if (!graphicType.IsGraphic())
            {
                if (graphicType.IsEmotePlane())
                {
                    modeEmote = true;
                }else if (graphicType.IsPlane())
                {
                    modePlane = true;
                }
                else
                {
                    return null;
                }
            }

            // Keys are resolved at build time through the graphic manager for all three target
            // kinds.
            string[] keys = GetGraphicKeyParam(graphicType);
            var colorMode = CsGraphic.ColorMode.Normal;
            var mode = "norm";
            // "mono", "sepia" and "np" select a colour mode; any other text keeps Normal. Emote
            // planes receive the raw text instead, including "norm" when no argument is given.
            if (paramLength >= 2)
            {
                mode = GetStringParam(1);
                switch (mode)
                {
                    default:
                        break;
                    case "mono":
                        colorMode = CsGraphic.ColorMode.Mono;
                        break;
                    case "sepia":
                        colorMode = CsGraphic.ColorMode.Sepia;
                        break;
                    case "np":
                        colorMode = CsGraphic.ColorMode.NP;
                        break;
                }
            }

            var model = CreateModel();
            model.Action = () =>
            {
                // The branch was fixed at build time. Emote planes take the text mode, planes and
                // graphics take the enum, and any other type returned null before reaching here.
                if (modeEmote)
                {
                    foreach (var key in keys)
                    {
                        emotePlaneController.CommandMode(key, mode);
                    }
                }
                else if (modePlane)
                {
                    foreach (var key in keys)
                    {
                        planeController.CommandMode(key, colorMode);
                    }
                }
                else
                {
                    foreach (var key in keys)
                    {
                        graphicController.CommandMode(key, colorMode);
                    }
                }
            };

            return model;
        }

        /// <summary>
        ///     色調設定
        /// </summary>
        public NovelCommandModel CommandTone()
        {
            Color tone;
            string[] keys;
            var gt = graphicType;

            // Plain planes have no tone; the command produces no model for them.
            if (graphicType == GraphicType.Pl)
            {
                return null;
            }

            // Mpl targets a single emote plane from the first key. Every other type resolves all
            // keys as graphics at build time.
            if (gt == GraphicType.Mpl)
            {
                keys = new string[1];
                keys[0] = GetPlaneKeyParam(0);
            }
            else
            {
                keys = GetGraphicKeyParam(graphicType);
            }

            var reset = false;
            string bgBank = null;
            var useCurrent = false;
            // The argument count selects the source. No argument resets to white. One argument is
            // a table name, or "bg" for the current background tone. Two arguments name a graphic
            // whose file tone is used. Four values are percentages.
            if (paramLength <= 1)
            {
                tone = new Color(1f, 1f, 1f, 1f);
                reset = true;
            }
            else if (paramLength == 2)
            {
                var type = GetStringParam(1);
                // "bg" defers to cs2Data.currentTone, which is read when the Action runs, so it
                // follows the last background load with an auto tone.
                if (type == "bg")
                {
                    useCurrent = true;
                    tone = new Color(1f, 1f, 1f, 1f);
                }
                else
                {
                    // The named table entry is in percent. Setting all four channels here also
                    // gives the uninitialised tone a value.
                    var t = cs2Data.bgToneTable.GetFromTable(type);
                    tone.r = t.r * 0.01f;
                    tone.g = t.g * 0.01f;
                    tone.b = t.b * 0.01f;
                    tone.a = t.a * 0.01f;
                }
            }
            else if (paramLength == 3)
            {
                // The graphic is named as "type bank" and looked up only when the Action runs. If
                // it does not exist then, the tone falls back to white.
                var type = GetStringParam(1);
                var bank = GetIntParam(2, 0);
                bgBank = $"{type} {bank}";
                tone = new Color(1f, 1f, 1f, 1f);
            }
            else
            {
                // Missing channels default to 100 percent. For example, "100 80 80" leaves alpha
                // at 100 and gives Color(1, 0.8, 0.8, 1).
                Vector4 t = new Vector4(100f, 100f, 100f, 100f);
                GetVectorParam(1, 4).Copy(ref t);
                tone = t;
                tone.r = tone.r * 0.01f;
                tone.g = tone.g * 0.01f;
                tone.b = tone.b * 0.01f;
                tone.a = tone.a * 0.01f;
            }

            var model = CreateModel();
            model.Action = () =>
            {
                // The run-time overrides replace the tone chosen at build time. Because the lambda
                // captures tone, each run overwrites the same variable.
                if (bgBank != null)
                {
                    //背景画像の色を適応
                    var cgo = graphicManager[bgBank];
                    if (cgo != null)
                    {
                        cs2Data.bgToneTable.GetFromFile(cgo.FileName, out var t);
                        tone.r = t.r * 0.01f;
                        tone.g = t.g * 0.01f;
                        tone.b = t.b * 0.01f;
                        tone.a = t.a * 0.01f;
                    }
                    else
                    {
                        tone = new Color(1f, 1f, 1f, 1f);
                    }
                }

                if (useCurrent)
                {
                    var t = cs2Data.currentTone;
                    tone.r = t.r * 0.01f;
                    tone.g = t.g * 0.01f;
                    tone.b = t.b * 0.01f;
                    tone.a = t.a * 0.01f;
                }

                // Mpl receives only the pre-tone call. Graphics receive both the pre-tone and the
                // tone call, with the reset flag from the no-argument case.
                if (gt == GraphicType.Mpl)
                {
                    foreach (var key in keys)
                    {
                        emotePlaneController.CommandPreTone(key, tone);
                    }
                }
                else
                {
                    foreach (var key in keys)
                    {
                        graphicController.CommandPreTone(key, tone);
                        graphicController.CommandTone(key, tone, reset);
                    }
                }
            };
            return model;
        }

        /// <summary>
        ///     プレーン作成処理
        /// </summary>
        public NovelCommandModel CommandCreatePlane()
        {
            // The default size is the screen resolution divided by ScreenMag. For example,
            // 1920x1080 with ScreenMag 2 gives 960x540 in script units.
            var sm = SingletonClass<Config.ConfigData>.Instance.SystemSetting.ScreenMag;
            var sx = SingletonClass<SystemData>.Instance.ScreenResolution.x / sm;
            var sy = SingletonClass<SystemData>.Instance.ScreenResolution.y / sm;
            // This initial size is overwritten inside the Action before use.
            Vector2Int size = new Vector2Int((int)sx, (int)sy);
            // The width comes from param[0], which is the numeric operation text that routed here,
            // and the height from param[1]. The screen-based values are the fallbacks.
            if (param.Length != 0)
            {
                sx = GetIntParam(0, (int)sx);
            }

            if (param.Length > 1)
            {
                sy = GetIntParam(1, (int)sy);
            }

            var key = GetPlaneKeyParam(0);
            var model = CreateModel();
            model.Action = () =>
            {
                // The trailing number of the resolved key must be non-negative, or the Action does
                // nothing.
                var pictureNo = GetPlaneKeyIndex(key);
                if (pictureNo >= 0)
                {
                    // When cs2Data holds valid vram data for this key, it supplies the vram
                    // position, and below it supplies the base and position. Otherwise the vram
                    // origin and a default depth are used.
                    Cs2Data.VramData vramData = cs2Data.GetPlaneVramData(key);
                    Vector2Int vramPos = Vector2Int.zero;
                    if (vramData.IsValid())
                    {
                        vramPos.x = vramData.VramPosition.x;
                        vramPos.y = vramData.VramPosition.y;
                    }

                    // Script units are scaled back to pixels. For example, a width of 640 with
                    // ScreenMag 2 becomes 1280.
                    size.x = (int)(sx * sm);
                    size.y = (int)(sy * sm);

                    //Plane作成
                    planeController.CommandCreate(key, vramPos, size, SingletonClass<Config.ConfigData>.Instance.SystemSetting.ScreenMag);
                    var cgo = planeManager[key];
                    if (cgo != null)
                    {
                        cs2Data.layerGroup.Add(cgo);
                    }

                    // Stored vram data restores base and position. Without it, a default depth is
                    // inserted together with a zero shift.
                    if (vramData.IsValid())
                    {
                        planeController.CommandBase(key, vramData.Base);
                        planeController.CommandPosition(key, vramData.Position);
                    }
                    else
                    {
                        // Depth is pictureNo * 1000 + 5000, so each plane number gets its own
                        // step, increasing with the number. For example, plane 0 sits at 5000 and
                        // plane 3 at 8000.
                        float posz = pictureNo * 1000 + 5000;
                        Vector3 position = new Vector3(0, 0, posz);
                        Vector3 shift = new Vector3(0, 0, 0);
                        planeController.InsertDefaultParam(key, position, shift);
                    }

                    //親レイヤー設定
                    var rootLayer = KeyManager<LayerSetManager, CsLayerSet>.Instance.DefaultVisual2DLayerSet.RootLayer;
                    // The parent is the root layer of the default 2D layer set. This assumes the
                    // plane manager returned an object for the key.
                    cgo.SetParentLayer(rootLayer);

                    //vramの設定
                    if (cgo is CsPlane plane)
                    {
                        plane.SetVram(SingletonMonoBehaviour<global::DalraDor.DalraDor>.Instance.SystemData.CurrentVram, vramPos, size);
                    }

                    // Default status and linking to the 2D camera come last, after parenting and
                    // vram setup.
                    cgo.SetStatusDefault();
                    cgo.LinkRelativeStatus(cs2Data.cs2Camera2D);
                }
            };

            return model;
        }

        /// <summary>
        ///     単色プレーン作成処理
        /// </summary>
        public NovelCommandModel CommandColorPlane(uint color)
        {
            // The default size is in script units, the resolution divided by ScreenMag, and
            // ScreenMag is passed alongside it to the controller.
            Vector2 size = SingletonClass<SystemData>.Instance.ScreenResolution;
            size.x /= SingletonClass<Config.ConfigData>.Instance.SystemSetting.ScreenMag;
            size.y /= SingletonClass<Config.ConfigData>.Instance.SystemSetting.ScreenMag;
            var col = new Color32();
            // Bytes from low to high are read as b, g, r, a, the reverse of CommandColorImage for
            // red and blue. For example, 0x11223344 gives r 0x22, g 0x33, b 0x44, a 0x11.
            col.b = (byte)(color & 0xff);
            col.g = (byte)((color & 0xff00) >> 8);
            col.r = (byte)((color & 0xff0000) >> 16);
            col.a = (byte)((color & 0xff000000) >> 24);

            // Width and height come from param[1] and param[2], falling back to the screen-based
            // values. param[0] is the colour.
            if (paramLength > 1)
            {
                size.x = GetIntParam(1, (int)size.x);
            }

            if (paramLength > 2)
            {
                size.y = GetIntParam(2, (int)size.y);
            }

            var key = GetPlaneKeyParam(0);
            var model = CreateModel();
            model.Action = () =>
            {
                // A colour plane gets the default depth, but none of the vram, parent layer or
                // camera setup that CommandCreatePlane performs.
                var pictureNo = GetPlaneKeyIndex(key);
                if (pictureNo >= 0)
                {
                    //Plane作成
                    planeController.CommandColorPlane(key, size, col, SingletonClass<Config.ConfigData>.Instance.SystemSetting.ScreenMag);
                    var cgo = planeManager[key];
                    if (cgo != null)
                    {
                        cs2Data.layerGroup.Add(cgo);
                    }

                    float posz = pictureNo * 1000 + 5000;
                    Vector3 position = new Vector3(0, 0, posz);
                    Vector3 shift = new Vector3(0, 0, 0);
                    planeController.InsertDefaultParam(key, position, shift);
                }
            };

            return model;
        }

        /// <summary>
        ///     カメラをコピーした画像を作成します。
        /// </summary>
        public NovelCommandModel CommandCameraPlane()
        {
            // Camera index 0 is used when no argument follows. When an argument is present but
            // unreadable, the fallback is 2.
            var cameraIndex = 0;
            if (paramLength > 1)
            {
                cameraIndex = GetIntParam(1, 2);
            }

            // The plane key is resolved at build time. The Action still checks it, since a null
            // key gives index -1 and skips the work.
            var key = GetPlaneKeyParam(0);
            var model = CreateModel();
            model.Action = () =>
            {
                var pictureNo = GetPlaneKeyIndex(key);
                if (pictureNo >= 0)
                {
                    planeController.CommandCameraPlane(key, cameraIndex);
                    var cgo = planeManager[key];
                    if (cgo != null)
                    {
                        cs2Data.layerGroup.Add(cgo);
                    }

                    float posz = pictureNo * 1000 + 5000;
                    Vector3 position = new Vector3(0, 0, posz);
                    Vector3 shift = new Vector3(0, 0, 0);
                    planeController.InsertDefaultParam(key, position, shift);
                }
            };

            return model;
        }

        /// <summary>
        ///     Planeマスク処理
        /// </summary>
        public NovelCommandModel CommandPlaneMask()
        {
            var key = GetPlaneKeyParam(0);

            // Without a second argument the mask name is null, and that null is passed on to the
            // controller.
            string maskname = null;
            if (paramLength > 1)
            {
                maskname = GetStringParam(1);
            }

            var model = CreateModel();
            model.Action = () =>
            {
                if (GetPlaneKeyIndex(key) >= 0)
                {
                    planeController.CommandPlaneMask(key, maskname);
                }
            };
            return model;
        }

        /// <summary>
        ///     動画再生処理
        /// </summary>
        public NovelCommandModel CommandVideo()
        {
            string moviefile = null;
            if (paramLength > 1)
            {
                moviefile = GetStringParam(1);
            }

            // A video command needs a file name; without one, no model is produced.
            if (string.IsNullOrEmpty(moviefile))
            {
                return null;
            }

            var key = GetPlaneKeyParam(0);
            var model = CreateModel();
            model.Action = () =>
            {
                Vector3 pos;
                // The current position of an existing video plane on this key is read before the
                // plane is recreated. If there is none, the screen centre is used, for example
                // (960, 540, 0) at 1920x1080.
                CsVideoPlane videoPlane = planeManager[key] as CsVideoPlane;
                if (videoPlane != null)
                {
                    pos = videoPlane.Status.Position;
                }
                else
                {
                    pos = new Vector3(
                        SingletonClass<SystemData>.Instance.ScreenResolution.x / 2f,
                        SingletonClass<SystemData>.Instance.ScreenResolution.y / 2f,
                        0f);
                }

                // The video plane is created only for a valid plane number. The remembered
                // position is passed as the third InsertDefaultParam argument, where the other
                // creators pass a zero shift.
                var pictureNo = GetPlaneKeyIndex(key);
                if (pictureNo >= 0)
                {
                    planeController.CommandVideoPlane(key, moviefile);
                    videoPlane = planeManager[key] as CsVideoPlane;
                    if (videoPlane != null)
                    {
                        cs2Data.layerGroup.Add(videoPlane);
                    }

                    float posz = pictureNo * 1000 + 5000;
                    Vector3 position = new Vector3(0, 0, posz);
                    planeController.InsertDefaultParam(key, position, pos);
                }
            };

            return model;
        }

        public NovelCommandModel CommandRectanglePlane()
        {
            return null;
        }

        public NovelCommandModel CommandRepeatPlane()
        {
            return null;
        }

        public NovelCommandModel CommandSpecialPlane()
        {
            return null;
        }

        /// <summary>
        ///     複製プレーン作成処理
        /// </summary>
        public NovelCommandModel CommandVram()
        {
            // The arguments are copied because the Action reads them when it runs, after param may
            // hold another command's values.
            var sm = SingletonClass<Config.ConfigData>.Instance.SystemSetting.ScreenMag;
            var position = new Vector2Int();
            var prm = new string[param.Length];
            param.CopyTo(prm, 0);

            var key = GetPlaneKeyParam(0);

            var model = CreateModel();

            model.Action = () =>
            {
                var pictureNo = GetPlaneKeyIndex(key);
                if (pictureNo >= 0)
                {
                    // The plane being rebuilt must already exist as a CsPlane; otherwise nothing
                    // happens.
                    var vramFile = planeManager[key] as CsPlane;
                    if (vramFile == null)
                    {
                        return;
                    }

                    // The linked inner layers are saved before CommandCreate, because afterwards
                    // planeManager[key] refers to the new plane. The old plane stays reachable
                    // through vramFile.
                    CsLayerBase[] linkGraphic = null;
                    if (vramFile.InnerLayers.Count > 0)
                    {
                        linkGraphic = new CsLayerBase[vramFile.InnerLayers.Count];
                        vramFile.InnerLayers.CopyTo(linkGraphic);
                    }

                    var size = vramFile.VramRect.size;
                    Cs2Data.VramData vramData = cs2Data.GetPlaneVramData(key);
                    var vramPos = Vector2Int.zero;
                    // Stored vram data gives a fallback position converted from pixels to script
                    // units, for example 400 / 2 = 200 with ScreenMag 2.
                    if (vramData.IsValid())
                    {
                        vramPos.x = (int)(vramData.Position.x / sm);
                        vramPos.y = (int)(vramData.Position.y / sm);
                    }

                    // param[1] and param[2] set the new position in script units, with the stored
                    // values as fallbacks. position is captured and keeps its previous value when
                    // an argument is absent.
                    if (prm.Length > 1)
                    {
                        position.x = GetIntParam(prm[1], vramPos.x);
                    }

                    if (prm.Length > 2)
                    {
                        position.y = GetIntParam(prm[2], vramPos.y);
                    }

                    // Script units are converted back to pixels for the vram position, for example
                    // 200 * 2 = 400.
                    vramPos.x = (int)(position.x * sm);
                    vramPos.y = (int)(position.y * sm);

                    //Plane作成
                    planeController.CommandCreate(key, vramPos, size, SingletonClass<Config.ConfigData>.Instance.SystemSetting.ScreenMag);
                    var cgo = planeManager[key];
                    if (cgo != null)
                    {
                        cs2Data.layerGroup.Add(cgo);
                    }

                    // The status is copied from the old plane before that plane is removed from
                    // layerGroup, so the new plane takes over its state.
                    cgo.Status.Copy(vramFile.Status);

                    //もとの複製プレーンレイヤー解除
                    cs2Data.layerGroup.Remove(vramFile);

                    //親レイヤー設定
                    var rootLayer = KeyManager<LayerSetManager, CsLayerSet>.Instance.DefaultVisual2DLayerSet.RootLayer;
                    cgo.SetParentLayer(rootLayer);

                    //リンクプレーンに書き込み
                    if (cgo is CsPlane plane)
                    {
                        plane.SetVram(SingletonMonoBehaviour<global::DalraDor.DalraDor>.Instance.SystemData.CurrentVram, vramPos, size);

                        //リンクしていた画像も付け替える
                        if (linkGraphic != null)
                        {
                            // Graphics that were linked to the old plane are re-linked to the new
                            // CsPlane; other inner layer kinds are left alone.
                            foreach (var graphic in linkGraphic)
                            {
                                if (graphic is CsGraphic cgo2)
                                {
                                    cgo2.SetLinkPlane(plane);
                                }
                            }
                        }
                    }

                    cgo.SetStatusDefault();
                    cgo.LinkRelativeStatus(cs2Data.cs2Camera2D);
                }
            };

            return model;
        }

        /// <summary>
        ///     ブレンドモード設定
        /// </summary>
        public NovelCommandModel CommandBmode()
        {
            var model = CreateModel();
            var gtype = graphicType;
            string[] keylist = new string[keys.Length];
            keys.CopyTo(keylist, 0);
            // 1 is Add1, 2 Add2, 3 Multiple, 4 Inversion and 5 Double. Any other value, or no
            // argument, gives Normal.
            var blendMode = CsPlaneBase.BlendMode.Normal;
            if (param.Length >= 2)
            {
                switch (GetIntParam(1))
                {
                    default:
                        blendMode = CsPlaneBase.BlendMode.Normal;
                        break;
                    case 1:
                        blendMode = CsPlaneBase.BlendMode.Add1;
                        break;
                    case 2:
                        blendMode = CsPlaneBase.BlendMode.Add2;
                        break;
                    case 3:
                        blendMode = CsPlaneBase.BlendMode.Multiple;
                        break;
                    case 4:
                        blendMode = CsPlaneBase.BlendMode.Inversion;
                        break;
                    case 5:
                        blendMode = CsPlaneBase.BlendMode.Double;
                        break;
                }
            }

            model.Action = () =>
            {
                var keys = GetConvertKeyList(gtype, keylist).ToArray();
                foreach (var key in keys)
                {
                    var pictureNo = GetPlaneKeyIndex(key);
                    if (pictureNo >= 0)
                    {
                        // Only Pl and Epl planes receive the blend mode; the key check still runs
                        // for the other types, but nothing is applied.
                        switch (gtype)
                        {
                            case GraphicType.Pl:
                                planeController.CommandBlendMode(key, blendMode);
                                break;
                            case GraphicType.Epl:
                                eplPlaneController.CommandBlendMode(key, blendMode);
                                break;
                        }
                    }
                }
            };

            return model;
        }

        public NovelCommandModel CommandAfter()
        {
            return null;
        }

        /// <summary>
        ///     動画コマンド
        /// </summary>
        public NovelCommandModel CommandVcom()
        {
            string command = null;
            if (paramLength > 1)
            {
                command = GetStringParam(1);
            }

            // A video control needs a sub-command such as play or stop; without one, no model is
            // produced.
            if (string.IsNullOrEmpty(command))
            {
                return null;
            }

            //PlaneKeyの複数検索対応
            var keys = GetPlaneKeyParam();
            // The sub-command's own arguments are copied from index 2 onward into a local array
            // that hides the param field inside the lambda.
            string[] param = new string[paramLength - 2];

            for (int i = 0; i < paramLength - 2; i++)
            {
                param[i] = GetStringParam(i + 2);
            }

            var model = CreateModel();
            model.Action = () =>
            {
                foreach (var key in keys)
                {
                    CsVideoPlane videoPlane = planeManager[key] as CsVideoPlane;
                    if (videoPlane != null)
                    {
                        // Keys that do not refer to a video plane are skipped, as are unknown
                        // sub-commands.
                        switch (command)
                        {
                            case "play":
                                var playcount = 1;
                                if (param.Length > 0)
                                {
                                    playcount = SingletonClass<VariableData>.Instance.GetParamInt(0, param[0]);
                                }

                                // A single-play video is stopped instead of played during jump
                                // mode. The continue moves on to the next key, not out of the
                                // switch.
                                if (NovelCommand.IsPlayModeJump && playcount == 1)
                                {
                                    videoPlane.StopVideo();
                                    continue;
                                }

                                // When the screen effect skip setting is on, play does nothing for
                                // this key.
                                if (SingletonClass<Config.ConfigData>.Instance.Effect.SkipScreenEffect)
                                {
                                    continue;
                                }

                                // Normal mode reads and starts the video. In jump mode, counts
                                // other than 1 are only recorded through SetPlayCount.
                                if (!NovelCommand.IsPlayModeJump)
                                {
                                    videoPlane.ReadVideo();
                                    videoPlane.PlayVideo(playcount);
                                }
                                else
                                {
                                    videoPlane.SetPlayCount(playcount);
                                }
                                break;
                            case "stop":
                                videoPlane.StopVideo();
                                break;
                            case "vol":
                                var vol = 1f;
                                if (param.Length > 0)
                                {
                                    // The volume is a percentage with 1.0 as the default, for
                                    // example 50 gives 0.5.
                                    vol = SingletonClass<VariableData>.Instance.GetParamInt(0, param[0]) / 100f;
                                }
                                videoPlane.SetVolume(vol);
                                break;
                            case "speed":
                                var speed = 1f;
                                if (param.Length > 0)
                                {
                                    // The speed is a percentage, for example 200 gives 2.0, with
                                    // 1.0 as the default.
                                    speed = SingletonClass<VariableData>.Instance.GetParamInt(0, param[0]) / 100f;
                                }

                                videoPlane.SetSpeed(speed);
                                break;
                            case "pause":
                                videoPlane.Pause();
                                break;
                            case "resume":
                                videoPlane.Resume();
                                break;
                        }
                    }
                }
            };

            return model;
        }

        /// <summary>
        ///     速度設定
        /// </summary>
        public NovelCommandModel CommandSpeed()
        {
            var model = CreateModel();
            string[] keylist = new string[keys.Length];
            keys.CopyTo(keylist, 0);
            var gtype = graphicType;
            // The rate text is kept as is and evaluated only when the Action runs, so variables in
            // it take their run-time values.
            var rates = "100";
            if (param.Length >= 2)
            {
                rates = GetStringParam(param[1]);
            }

            // Only effect planes have an Action here; other types get a model with no Action set.
            if (graphicType.IsEfkPlane())
            {
                model.Action = () =>
                {
                    var keys = GetConvertKeyList(gtype, keylist).ToArray();
                    // The evaluated rate is a percentage with 0 as its fallback, for example 150
                    // gives 1.5.
                    var s = SingletonClass<VariableData>.Instance.GetParamInt(0, rates) * 0.01f;

                    foreach (var key in keys)
                    {
                        eplPlaneController.CommandSpeed(key, s);
                    }
                };
            }

            return model;
        }

        /// <summary>
        ///     プレーン切り替え
        /// </summary>
        public NovelCommandModel CommandPl()
        {
            var model = CreateModel();
            string[] keylist = new string[keys.Length];
            keys.CopyTo(keylist, 0);
            var gtype = graphicType;
            string planeKey = null;
            // The target plane key is resolved at build time from param[1]. Without that argument,
            // or if it is out of range, null is passed to the controller.
            if (param.Length >= 2)
            {
                planeKey = GetPlaneKeyParam(param[1]);
            }

            // Only graphic types are moved to another plane; for other types the model has no
            // Action.
            if (graphicType.IsGraphic())
            {
                model.Action = () =>
                {
                    var keys = GetConvertKeyList(gtype, keylist).ToArray();

                    foreach (var key in keys)
                    {
                        graphicController.CommandPl(key, planeKey);
                    }
                };
            }

            return model;
        }

        public NovelCommandModel Command2D()
        {
            var model = CreateModel();
            string[] keylist = new string[keys.Length];
            var gtype = graphicType;
            keys.CopyTo(keylist, 0);

            // Graphics and planes each switch to the 2D target layer and then reset their default
            // status. Types that are neither get a model with no Action.
            if (graphicType.IsGraphic())
            {
                model.Action = () =>
                {
                    var keys = GetConvertKeyList(gtype, keylist).ToArray();

                    foreach (var key in keys)
                    {
                        graphicController.CommandTargetLayer2D(key);
                        cs2Data.ResetDefaultGraphicStatus(key);
                    }
                };
            }

            if (graphicType.IsPlane())
            {
                model.Action = () =>
                {
                    var keys = GetConvertKeyList(gtype, keylist).ToArray();

                    foreach (var key in keys)
                    {
                        planeController.CommandTargetLayer2D(key);
                        cs2Data.ResetDefaultPlaneStatus(key);
                    }
                };
            }

            return model;
        }

        public NovelCommandModel Command3D()
        {
            var model = CreateModel();
            string[] keylist = new string[keys.Length];
            keys.CopyTo(keylist, 0);
            var gtype = graphicType;
            // The same as Command2D, but switching to the 3D target layer.
            if (graphicType.IsGraphic())
            {
                model.Action = () =>
                {
                    var keys = GetConvertKeyList(gtype, keylist).ToArray();

                    foreach (var key in keys)
                    {
                        graphicController.CommandTargetLayer3D(key);
                        cs2Data.ResetDefaultGraphicStatus(key);
                    }
                };
            }

            if (graphicType.IsPlane())
            {
                model.Action = () =>
                {
                    var keys = GetConvertKeyList(gtype, keylist).ToArray();
                    foreach (var key in keys)
                    {
                        planeController.CommandTargetLayer3D(key);
                        cs2Data.ResetDefaultPlaneStatus(key);
                    }
                };
            }

            return model;
        }

        /// <summary>
        ///     生成済みプレーンを再生成
        /// </summary>
        public NovelCommandModel CommandCapture()
        {
            var captureKey = GetPlaneKeyParam(0);
            var model = CreateModel();

            model.Action = () =>
            {
                // The plane is recaptured only for a valid plane number, then registered in
                // layerGroup and given the default depth.
                var pictureNo = GetPlaneKeyIndex(captureKey);
                if (pictureNo >= 0)
                {
                    //Plane作成
                    planeController.CommandCapturePlane(captureKey, SingletonClass<Config.ConfigData>.Instance.SystemSetting.ScreenMag);
                    var cgo = planeManager[captureKey];
                    if (cgo != null)
                    {
                        cs2Data.layerGroup.Add(cgo);
                    }

                    float posz = pictureNo * 1000 + 5000;
                    Vector3 position = new Vector3(0, 0, posz);
                    Vector3 shift = new Vector3(0, 0, 0);
                    planeController.InsertDefaultParam(captureKey, position, shift);
                }
            };

            return model;
        }

        /// <summary>
        ///     画像動作処理
        /// </summary>
        public NovelCommandModel CommandMotion()
        {
            var model = CreateModel();
            string[] keylist = new string[keys.Length];
            keys.CopyTo(keylist, 0);
            var gtype = graphicType;

            // The operation name becomes the first token of the motion string. For example, param
            // ["move", "100", "200", "30"] gives "move 100 200 30".
            var motionParam = string.Join(" ", param, 0, paramLength);
            if (graphicType.IsCamera())
            {
                switch (graphicType)
                {
                    default:
                        model.Action = () =>
                        {
                            var keys = GetConvertKeyList(gtype, keylist).ToArray();
                            foreach (var key in keys)
                            {
                                // Camera motion is routed to the 2D or 3D controller by
                                // GetCameraType, as in the clear and stop paths.
                                switch (GetCameraType(key))
                                {
                                    case CameraType.Camera2D:
                                        cameraController2D.CommandMotion(key, motionParam);
                                        break;
                                    case CameraType.Camera3D:
                                        cameraController3D.CommandMotion(key, motionParam);
                                        break;
                                }
                            }
                        };
                        break;
                }
            }
            else if (graphicType.IsGraphic())
            {
                model.Action = () =>
                {
                    var keys = GetConvertKeyList(gtype, keylist).ToArray();
                    foreach (var key in keys)
                    {
                        graphicController.CommandMotion(key, motionParam);
                    }
                };
            }
            else if (graphicType.IsEfkPlane())
            {
                model.Action = () =>
                {
                    var keys = GetConvertKeyList(gtype, keylist).ToArray();

                    foreach (var key in keys)
                    {
                        eplPlaneController.CommandMotion(key, motionParam);
                    }
                };
            }
            else if (graphicType.IsEmotePlane())
            {
                model.Action = () =>
                {
                    var keys = GetConvertKeyList(gtype, keylist).ToArray();

                    foreach (var key in keys)
                    {
                        //スクリプト処理の後にのうごくを使用すると、
                        //モーション更新処理がGameLoop更新に行われなくなるので更新させる。
                        if (gtype == GraphicType.Fmpl)
                        {
                            // Fmpl motion is advanced by one frame's DeltaTime before the new
                            // motion is set.
                            emotePlaneManager[key].UpdateMotion(SingletonMonoBehaviour<global::DalraDor.DalraDor>.Instance.DeltaTime);
                        }
                        emotePlaneController.CommandMotion(key, motionParam);
                    }
                };
            }
            else
            {
                model.Action = () =>
                {
                    var keys = GetConvertKeyList(gtype, keylist).ToArray();
                    foreach (var key in keys)
                    {
                        planeController.CommandMotion(key, motionParam);
                    }
                };
            }

            return model;
        }

        /// <summary>
        ///     動作を停止
        /// </summary>
        public NovelCommandModel CommandStop()
        {
            var model = CreateModel();
            string[] keylist = new string[keys.Length];
            keys.CopyTo(keylist, 0);
            var gtype = graphicType;
            if (graphicType.IsCamera())
            {
                switch (graphicType)
                {
                    default:
                        model.Action = () =>
                        {
                            var keys = GetConvertKeyList(gtype, keylist).ToArray();
                            foreach (var key in keys)
                            {
                                switch (GetCameraType(key))
                                {
                                    case CameraType.Camera2D:
                                        cameraController2D.CommandStop(key);
                                        break;
                                    case CameraType.Camera3D:
                                        cameraController3D.CommandStop(key);
                                        break;
                                }
                            }
                        };
                        break;
                }
            }
            else if (graphicType.IsGraphic())
            {
                model.Action = () =>
                {
                    var keys = GetConvertKeyList(gtype, keylist).ToArray();
                    foreach (var key in keys)
                    {
                        graphicController.CommandStop(key);
                    }
                };
            }
            else if (graphicType.IsEmotePlane())
            {
                model.Action = () =>
                {
                    var keys = GetConvertKeyList(gtype, keylist).ToArray();
                    foreach (var key in keys)
                    {
                        emotePlaneController.CommandStop(key);
                    }
                };
            }
            else
            {
                // Effect planes have no branch here, so they reach this plane controller branch
                // along with plain planes.
                model.Action = () =>
                {
                    var keys = GetConvertKeyList(gtype, keylist).ToArray();
                    foreach (var key in keys)
                    {
                        planeController.CommandStop(key);
                    }
                };
            }

            return model;
        }

        private uint PackInt(int a, int b)
        {
            // Packs a into the low 16 bits and b into the high 16 bits. For example, PackInt(100,
            // -20) gives 0xFFEC0064.
            return (uint)(a & 65535) | ((uint)(b & 65535) << 16);
        }

        private int GetLoword(int a)
        {
            // The low 16 bits are sign-extended through short. For example, 0xFFEC0064 gives 100,
            // and values outside -32768..32767 wrap.
            return (short)(a & 65535);
        }

        private int GetHiword(int a)
        {
            // The high 16 bits are sign-extended through short. For example, 0xFFEC0064 gives -20,
            // reversing PackInt for values in short range.
            return (short)((a >> 16) & 65535);
        }

        private NovelCommandModel CommandRaster()
        {
            var modeFade = false;
            var enable = false;
            var horizontal = false;
            float raster = 0;
            float cycle = 0;
            float speed = 0;
            float fadetime = 0;
            var model = CreateModel();
            string[] keylist = new string[keys.Length];
            keys.CopyTo(keylist, 0);
            var gtype = graphicType;

            // "fade" as the first argument switches to the timed form, which shifts the raster,
            // cycle and speed arguments one position to the right.
            if (GetStringParam(1, "") == "fade")
            {
                modeFade = true;
                var frame = GetIntParam(2, 0);//1/60d
                // The frame count becomes seconds, for example 90 frames gives 1.5.
                fadetime = frame / 60f;
                raster = GetIntParam(3, 0);
                cycle = GetIntParam(4, 0);
                speed = GetIntParam(5, 0);
            }
            else
            {
                // A first argument of 1, or no argument, selects horizontal; any other value
                // selects vertical.
                if (GetIntParam(1, 1) == 1)
                {
                    horizontal = true;
                }
                else
                {
                    horizontal = false;
                }

                raster = GetIntParam(2, 0);
                cycle = GetIntParam(3, 0);
                speed = GetIntParam(4, 0);
                // The raster is enabled only when both cycle and speed are non-zero, so setting
                // either to 0 switches it off.
                if (cycle != 0 && speed != 0)
                {
                    enable = true;
                }
            }

            model.Action = () =>
            {
                var keys = GetConvertKeyList(gtype, keylist).ToArray();
                foreach (var key in keys)
                {
                    // Every resolved key goes to the plane controller, whatever the current type.
                    if (modeFade)
                    {
                        planeController.CommandRasterFade(key, fadetime, raster, cycle, speed);
                    }
                    else
                    {
                        planeController.CommandRaster(key, enable, horizontal, raster, cycle, speed);
                    }
                }
            };

            return model;
        }

        private NovelCommandModel CommandPersmode()
        {
            return null;
        }

        private NovelCommandModel CommandAttr()
        {
            // At least an attribute id is needed. The following arguments are variable indices,
            // where -1 means do not store.
            if (param.Length < 2)
            {
                return null;
            }

            var id = GetIntParam(1);
            var varX = GetIntParam(2, -1);
            var varY = GetIntParam(3, -1);
            var varWidth = GetIntParam(4, -1);
            var varHeight = GetIntParam(5, -1);
            var varColor = GetIntParam(6, -1);
            var model = CreateModel();
            string[] keylist = new string[keys.Length];
            keys.CopyTo(keylist, 0);
            var gtype = graphicType;
            model.Action = () =>
            {
                var mag = SingletonClass<Config.ConfigData>.Instance.SystemSetting.ScreenMag;
                var keys = GetConvertKeyList(gtype, keylist).ToArray();

                // Every key writes to the same variables, so with several keys the values of the
                // last key remain.
                foreach (var key in keys)
                {
                    // The resolved key is converted again before the controller call.
                    var expansionKey = ExpansionVariableKey(key);
                    graphicController.CommandAttr(expansionKey, id, out var x, out var y, out var width, out var height, out var color);

                    var gv = SingletonClass<VariableData>.Instance.Data;
                    if (varX != -1)
                    {
                        // Sizes and positions are converted from pixels to script units and
                        // truncated. For example, x 301 with ScreenMag 2 stores 150. The colour is
                        // stored unchanged.
                        gv.IntVariable[varX] = (int)(x / mag);
                    }

                    if (varY != -1)
                    {
                        gv.IntVariable[varY] = (int)(y / mag);
                    }

                    if (varWidth != -1)
                    {
                        gv.IntVariable[varWidth] = (int)(width / mag);
                    }

                    if (varHeight != -1)
                    {
                        gv.IntVariable[varHeight] = (int)(height / mag);
                    }

                    if (varColor != -1)
                    {
                        gv.IntVariable[varColor] = color;
                    }
                }
            };

            return model;
        }

        private NovelCommandModel CommandPackpl()
        {
            // param[1] is the first of a run of integer variables, two per key. A target plane in
            // param[2] saves and moves; without it, -1 restores from the variables.
            var varx = GetIntParam(1);
            var pl = GetIntParam(2, -1);
            var model = CreateModel();
            string[] keylist = new string[keys.Length];
            keys.CopyTo(keylist, 0);
            var gtype = graphicType;
            model.Action = () =>
            {
                var gv = SingletonClass<VariableData>.Instance.Data;
                var gvs = gv.IntVariable;

                var keys = GetConvertKeyList(gtype, keylist).ToArray();

                // Saving stores each graphic's old position and link plane number. The graphic is
                // then moved to the target plane, with its position adjusted so it stays in the
                // same place.
                if (pl != -1)
                {
                    var plKey = planeManager.GetKeyString(pl);
                    foreach (var key in keys)
                    {
                        var graphic = graphicManager[key];

                        var pos = graphic.Status.Position;
                        // The position is packed before any adjustment, so the stored value is
                        // relative to the old plane.
                        var packpos = PackInt((int)pos.x, (int)pos.y);

                        gvs[varx] = (int)packpos;
                        varx++;

                        // The link plane number is the second space-separated token of its key
                        // name, or 0 when there is no second token.
                        var linkOne = graphic.GetLinkPlane(false);
                        var linkKey = linkOne.KeyName.Split(' ');
                        int linkId = 0;
                        if (linkKey.Length >= 2)
                        {
                            linkId = int.Parse(linkKey[1]);
                        }

                        gvs[varx] = linkId;
                        varx++;

                        // A plane's effective origin is Position + Shift - Anchor, computed for
                        // both the old link plane and the target plane.
                        var linkPos = linkOne.Status.Position;
                        linkPos.x += linkOne.Status.Shift.x;
                        linkPos.y += linkOne.Status.Shift.y;
                        linkPos.x -= linkOne.Status.Anchor.x;
                        linkPos.y -= linkOne.Status.Anchor.y;

                        var setPlaneOne = planeManager[plKey];
                        var setPlanePos = setPlaneOne.Status.Position;
                        setPlanePos.x += setPlaneOne.Status.Shift.x;
                        setPlanePos.y += setPlaneOne.Status.Shift.y;
                        setPlanePos.x -= setPlaneOne.Status.Anchor.x;
                        setPlanePos.y -= setPlaneOne.Status.Anchor.y;

                        // The difference of the two origins is added. For example, a graphic at
                        // (100, 50) on a plane with origin (200, 0), moved to a plane with origin
                        // (0, 0), ends at (300, 50).
                        pos.x += linkPos.x - setPlanePos.x;
                        pos.y += linkPos.y - setPlanePos.y;

                        graphicController.CommandPl(key, plKey);
                        graphicController.CommandPosition(key, pos);
                    }
                }
                else
                {
                    // Restoring reads the two variables per key in the same order they were
                    // written, position then plane number.
                    foreach (var key in keys)
                    {
                        var graph = graphicManager[key];
                        var pos = graph.Status.Position;
                        // x and y are unpacked with sign extension; z keeps the graphic's current
                        // value.
                        pos.x = GetLoword(gvs[varx]);
                        pos.y = GetHiword(gvs[varx]);
                        graph.Status.Position = pos;
                        varx++;

                        // The stored plane number replaces pl, and the graphic is moved back to
                        // that plane.
                        pl = gvs[varx];
                        varx++;

                        var plKey = planeManager.GetKeyString(pl);
                        graphicController.CommandPl(key, plKey);
                    }
                }
            };

            return model;
        }

        private NovelCommandModel CommandAttpos()
        {
            // At least an attribute id is needed. The x and y variable indices follow, where -1
            // means skip.
            if (param.Length < 2)
            {
                return null;
            }

            var id = GetIntParam(1);
            var varX = GetIntParam(2, -1);
            var varY = GetIntParam(3, -1);

            var model = CreateModel();
            string[] keylist = new string[keys.Length];
            keys.CopyTo(keylist, 0);
            var gtype = graphicType;
            model.Action = () =>
            {
                var keys = GetConvertKeyList(gtype, keylist).ToArray();

                foreach (var key in keys)
                {
                    //少しややこしいが、命令値のキーと変数値のキーが違う為変換をかける
                    var expansionKey = ExpansionVariableKey(key);
                    graphicController.CommandAttpos(expansionKey, id, out var x, out var y);
                    var gv = SingletonClass<VariableData>.Instance.Data;
                    if (varX != -1)
                    {
                        // Unlike CommandAttr, the coordinates are stored without dividing by
                        // ScreenMag. With several keys, the last key's values remain.
                        gv.IntVariable[varX] = x;
                    }

                    if (varY != -1)
                    {
                        gv.IntVariable[varY] = y;
                    }
                }
            };

            return model;
        }

        private NovelCommandModel CommandLipbank()
        {
            return null;
        }

        private NovelCommandModel CommandVeff()
        {
            return null;
        }

        private NovelCommandModel CommandAnm()
        {
            return null;
        }

        private NovelCommandModel CommandAnmset()
        {
            return null;
        }

        private NovelCommandModel CommandAnmframe()
        {
            return null;
        }

        private NovelCommandModel CommandAttach()
        {
            return null;
        }

        private NovelCommandModel CommandLoc()
        {
            return null;
        }

        private NovelCommandModel CommandSkip()
        {
            return null;
        }

        private NovelCommandModel CommandPlmode()
        {
            return null;
        }

        private NovelCommandModel CommandCommand()
        {
            return null;
        }

        private NovelCommandModel CommandAction()
        {
            return null;
        }

        private NovelCommandModel CommandWait()
        {
            return null;
        }

        private NovelCommandModel CommandCamera()
        {
            return null;
        }

        private NovelCommandModel CommandTopmask()
        {
            return null;
        }

        private NovelCommandModel CommandActcnv()
        {
            return null;
        }

        private NovelCommandModel CommandAutosave()
        {
            return null;
        }

        private NovelCommandModel CommandM2eff()
        {
            // Effects are enabled by default; an explicit 0 disables them.
            var enable = GetIntParam(1, 1) != 0;
            var model = CreateModel();
            string[] keylist = new string[keys.Length];
            keys.CopyTo(keylist, 0);
            var gtype = graphicType;
            model.Action = () =>
            {
                var keys = GetConvertKeyList(gtype, keylist).ToArray();

                foreach (var key in keys)
                {
                    emotePlaneController.CommandEnableEffect(key, enable);
                }
            };

            return model;
        }

        private NovelCommandModel CommandM2att()
        {
            var no = GetIntParam(1);
            // The third argument is read and discarded; the variable indices for x, y and z are in
            // params 3 to 5.
            GetIntParam(2, -1);
            var variableX = GetIntParam(3, -1);
            var variableY = GetIntParam(4, -1);
            var variableZ = GetIntParam(5, -1);
            var model = CreateModel();
            string[] keylist = new string[keys.Length];
            keys.CopyTo(keylist, 0);
            var gtype = graphicType;
            model.Action = () =>
            {
                var keys = GetConvertKeyList(gtype, keylist).ToArray();

                foreach (var key in keys)
                {
                    // The attribute point is offset by the emote's x and y position when a status
                    // exists. z is not offset, and all three values are truncated to int.
                    var v = emotePlaneController.CommandGetAttribute(key, no);
                    var status = emotePlaneController.CommandGetStatus(key);
                    if (status != null)
                    {
                        v.x += status.Position.x;
                        v.y += status.Position.y;
                    }

                    var gv = SingletonClass<VariableData>.Instance.Data;
                    if (variableX != -1)
                    {
                        gv.IntVariable[variableX] = (int)v.x;
                    }

                    if (variableY != -1)
                    {
                        gv.IntVariable[variableY] = (int)v.y;
                    }

                    if (variableZ != -1)
                    {
                        gv.IntVariable[variableZ] = (int)v.z;
                    }
                }
            };
            return model;
        }

        private NovelCommandModel CommandM2fspeed()
        {
            // With no scale argument the frame speed is reset to 1.0 for every key.
            var clear = false;
            if (paramLength <= 1)
            {
                clear = true;
            }
            // The scale is a percentage, for example 50 gives 0.5. A non-zero second value applies
            // it to the whole emote.
            var scale = GetIntParam(1) / 100f;
            var all = GetIntParam(2, 0) != 0;
            string[] parts = null;
            // The part names are copied from index 2, the same slot that is read as the all flag.
            if (paramLength > 2)
            {
                parts = new string[paramLength - 2];
                for (var i = 0; i < parts.Length; i++)
                {
                    parts[i] = param[i + 2];
                }
            }

            var model = CreateModel();
            string[] keylist = new string[keys.Length];
            keys.CopyTo(keylist, 0);
            var gtype = graphicType;
            model.Action = () =>
            {
                var keys = GetConvertKeyList(gtype, keylist).ToArray();
                foreach (var key in keys)
                {
                    // When all is set, the part list is ignored; when neither all nor parts is
                    // present, nothing changes.
                    if (clear == false)
                    {
                        if (all)
                        {
                            emotePlaneController.CommandSetFrameSpeed(key, scale);
                        }
                        else if (parts != null)
                        {
                            emotePlaneController.CommandSetFrameSpeed(key, parts, scale);
                        }
                    }
                    else
                    {
                        emotePlaneController.CommandSetFrameSpeed(key, 1f);
                    }
                }
            };

            return model;
        }

        private NovelCommandModel CommandM2prmscale()
        {
            var clear = false;
            if (paramLength <= 1)
            {
                clear = true;
            }
            // The same layout as CommandM2fspeed, but for parameter speed, and the no-argument
            // form calls the controller's reset instead of setting 1.0.
            var scale = GetIntParam(1) / 100f;
            var all = GetIntParam(2, 0) != 0;
            string[] parts = null;
            if (paramLength > 2)
            {
                parts = new string[paramLength - 2];
                for (var i = 0; i < parts.Length; i++)
                {
                    parts[i] = param[i + 2];
                }
            }

            var model = CreateModel();
            string[] keylist = new string[keys.Length];
            keys.CopyTo(keylist, 0);
            var gtype = graphicType;
            model.Action = () =>
            {
                var keys = GetConvertKeyList(gtype, keylist).ToArray();
                foreach (var key in keys)
                {
                    if (!clear)
                    {
                        if (all)
                        {
                            emotePlaneController.CommandSetPrmSpeed(key, scale);
                        }
                        else if (parts != null)
                        {
                            emotePlaneController.CommandSetPrmSpeed(key, parts, scale);
                        }
                    }
                    else
                    {
                        emotePlaneController.CommandResetPrmSpeed(key);
                    }
                }
            };

            return model;
        }

        private NovelCommandModel CommandM2body()
        {
            // The body name is passed unchanged to every resolved emote.
            var bodyname = GetStringParam(1);
            var model = CreateModel();
            string[] keylist = new string[keys.Length];
            keys.CopyTo(keylist, 0);
            var gtype = graphicType;
            model.Action = () =>
            {
                var keys = GetConvertKeyList(gtype, keylist).ToArray();

                foreach (var key in keys)
                {
                    emotePlaneController.CommandSetBody(key, bodyname);
                }
            };

            return model;
        }

        private NovelCommandModel CommandM2iner()
        {
            var flag = GetStringParam(1, "");
            var part = GetStringParam(2);
            var model = CreateModel();
            string[] keylist = new string[keys.Length];
            keys.CopyTo(keylist, 0);
            var gtype = graphicType;
            model.Action = () =>
            {
                var keys = GetConvertKeyList(gtype, keylist).ToArray();

                foreach (var key in keys)
                {
                    // Without a part name all inertia is cleared; with one, only that part's
                    // inertia is paused.
                    if (part == null)
                    {
                        emotePlaneController.CommandClearInertia(key);
                    }
                    else
                    {
                        emotePlaneController.CommandPauseInertia(key, part);
                    }
                }
            };

            return model;
        }

        private NovelCommandModel CommandM2enable_blink()
        {
            // Blinking is enabled by default; an explicit 0 disables it.
            var flag = GetIntParam(1, 1) != 0;
            var model = CreateModel();
            string[] keylist = new string[keys.Length];
            keys.CopyTo(keylist, 0);
            var gtype = graphicType;
            model.Action = () =>
            {
                var keys = GetConvertKeyList(gtype, keylist).ToArray();

                foreach (var key in keys)
                {
                    emotePlaneController.CommandEnableBlink(key, flag);
                }
            };

            return model;
        }

        private NovelCommandModel CommandM2enable_lip()
        {
            var flag = GetIntParam(1, 1) != 0;
            var model = CreateModel();
            string[] keylist = new string[keys.Length];
            keys.CopyTo(keylist, 0);
            var gtype = graphicType;
            model.Action = () =>
            {
                var keys = GetConvertKeyList(gtype, keylist).ToArray();

                foreach (var key in keys)
                {
                    emotePlaneController.CommandEnableLip(key, flag);
                }
                // The pass time of attached animations is reset once, after lip sync has been set
                // for every key.
                cs2Data.ResetAttachAnmPassTime();
            };

            return model;
        }

        private NovelCommandModel CommandM2splay()
        {
            var tag = GetStringParam(1);
            string[] keylist = new string[keys.Length];
            keys.CopyTo(keylist, 0);
            var gtype = graphicType;
            // An empty or missing tag produces no model.
            if (!string.IsNullOrEmpty(tag))
            {
                var model = CreateModel();
                model.Action = () =>
                {
                    var keys = GetConvertKeyList(gtype, keylist).ToArray();

                    foreach (var key in keys)
                    {
                        emotePlaneController.CommandSplay(key, tag);
                    }
                };
                return model;
            }

            return null;
        }

        private NovelCommandModel CommandM2draw()
        {
            return null;
        }

        private NovelCommandModel CommandM2wmot()
        {
            return null;
        }

        private NovelCommandModel CommandM2intmot()
        {
            var mot = GetStringParam(1);
            string[] keylist = new string[keys.Length];
            keys.CopyTo(keylist, 0);
            var gtype = graphicType;
            // A motion name is required; without one, no model is produced.
            if (mot != null)
            {
                var model = CreateModel();
                model.Action = () =>
                {
                    var keys = GetConvertKeyList(gtype, keylist).ToArray();

                    foreach (var key in keys)
                    {
                        emotePlaneController.CommandPlayMotion(key, mot);
                    }
                };
                return model;
            }

            return null;
        }

        private NovelCommandModel CommandTouch()
        {
            return null;
        }

        private NovelCommandModel CommandAttr_def()
        {
            return null;
        }
    }
}
