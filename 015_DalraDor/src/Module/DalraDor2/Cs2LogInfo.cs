/*
 * Rebuilds a bounded history of past message text by replaying script labels backwards along the
 * recorded route, and keeps it as a newest-first list of LogNode entries. The constructor runs
 * Build at once. Build walks route nodes from the end route index downward and reads each step's
 * label lines, gathering message text, the speaker name, pcm voice names and a mestips id. It
 * passes each step to Add with reverse off, so each entry is appended after the newer ones. Add
 * with reverse on inserts at the front instead, and either way drops the last entry once Log
 * exceeds logLimit. Build moves the localization manager's scene and step while reading and
 * restores them afterwards.
 */
using System.Collections.Generic;
using System.Linq;
using DalraDor.Value;
using DalraDor.Script;

namespace DalraDor.Module.DalraDor2
{
    public class Cs2LogInfo
    {
        /// <summary>
        /// One history entry: message text, speaker name, optional voice list, and the route index
        /// and step it came from.
        /// </summary>
        public class LogNode
        {
            public string message = "";
            public string name = "";
            /// <summary>
            /// Stays null until ApendPcm receives a non-empty name, so readers must expect null for
            /// an entry without voices.
            /// </summary>
            public List<string> pcmlist;
            /// <summary>
            /// -1 means no mestips id; Build passes -1 unless a mestips line in the step sets one.
            /// </summary>
            public int tips = -1;
            public int routeIndex;
            public int step;

            /// <summary>
            /// Leading escapes are stripped first. With reverse the text goes after the current
            /// message. Otherwise non-empty text goes in front, and if the current message ends in
            /// an IsEndEsc sequence, a further \n is first added to its end. Example: message "B\k"
            /// and mes "A" give "AB\k\n".
            /// </summary>
            public void ApendMessage(string mes, bool reverse)
            {
                mes = DeleteStartEsc(mes);
                if (reverse)
                {
                    message += mes;
                    return;
                }

                if (mes.Length > 0)
                {
                    if (message.Length > 0)
                    {
                        if (IsEndEsc(message))
                        {
                            message += "\\n";
                        }
                    }
                    message = mes + message;
                }
            }

            /// <summary>
            /// True when the text ends with \k, \@ or \n, each a backslash and one character; Build
            /// uses it to avoid adding \n; after a line that already ends in one of them.
            /// </summary>
            public static bool IsEndEsc(string mes)
            {
                if (mes.EndsWith("\\k"))
                {
                    return true;
                }
                if (mes.EndsWith("\\@"))
                {
                    return true;
                }
                if (mes.EndsWith("\\n"))
                {
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Repeatedly removes a leading \n or \r (two characters) or \pc, \pr or \pl (three
            /// characters), plus one ';' right after each, until none matches. Example: "\n;\pcHi"
            /// loses "\n;" and then "\pc", returning "Hi". An empty string comes back unchanged.
            /// </summary>
            private string DeleteStartEsc(string mes)
            {
                while (true)
                {
                    int length = 0;
                    if (mes.StartsWith("\\n")) length = 2;
                    if (mes.StartsWith("\\r")) length = 2;
                    if (mes.StartsWith("\\pc")) length = 3;
                    if (mes.StartsWith("\\pr")) length = 3;
                    if (mes.StartsWith("\\pl")) length = 3;
                    if (length <= 0)
                        break;

                    mes = mes[length..];
                    if (mes.Length > 0)
                    {
                        if (mes[0] == ';')
                            mes = mes[1..];
                    }
                }
                return mes;
            }

            public void SetName(string name)
            {
                this.name = name;
            }

            public void ApendPcm(string pcm)
            {
                // Null or empty names are skipped.
                if (!string.IsNullOrEmpty(pcm))
                {
                    pcmlist ??= new List<string>();
                    pcmlist.Add(pcm);
                }
            }
        }

        /// <summary>
        /// Index 0 is the newest entry; Dispose sets the list to null, and Clear checks for that.
        /// </summary>
        public List<LogNode> Log { get; private set; } = new();
        private Cs2Player cs2Player;
        /// <summary>
        /// Upper bound on Log.Count, enforced both by Build's loops and by Add.
        /// </summary>
        private int logLimit;

        public Cs2LogInfo(Cs2Player player, int limit)
        {
            cs2Player = player;
            logLimit = limit;
            // The history is filled here, so it reflects the route as recorded when the object is
            // created.
            Build();
        }

        public void Dispose()
        {
            Log.Clear();
            Log = null;
        }

        /// <summary>
        /// Returns null for any index outside 0..Log.Count-1 instead of throwing.
        /// </summary>
        public LogNode GetNode(int index)
        {
            if (index < 0)
                return null;

            if (index >= Log.Count)
                return null;

            return Log[index];
        }

        /// <summary>
        /// Messages that are null, empty or whitespace are ignored entirely, so pcm is only read
        /// when there is text, and it must not be null then. Each accepted call builds a fresh
        /// node.
        /// </summary>
        public void Add(int route, int step, string message, string name, List<string> pcm, int tips, bool reverse = true)
        {
            LogNode node = null;

            if (!string.IsNullOrWhiteSpace(message))
            {
                bool isNew = false;
                if (node == null)
                {
                    node = new LogNode();
                    isNew = true;
                }

                node.routeIndex = route;
                node.step = step;
                node.tips = tips;
                if (!string.IsNullOrEmpty(name))
                {
                    node.SetName(name);
                }
                node.ApendMessage(message, reverse);
                for (int i = 0; i < pcm.Count; i++)
                {
                    node.ApendPcm(pcm[i]);
                }

                if (isNew)
                {
                    // reverse puts the node at the front as the newest entry; Build passes false
                    // while walking backward, so its older entries go to the end.
                    if (reverse)
                    {
                        Log.Insert(0, node);
                    }
                    else
                    {
                        Log.Add(node);
                    }
                }
                // Only one entry is dropped per call, always the last one. Example: with limit 3
                // and 3 entries, a reverse add makes 4 and removes the entry at index 3.
                if (Log.Count > logLimit)
                {
                    Log.RemoveAt(Log.Count - 1);
                }
            }
        }

        private void Build()
        {
            Log.Clear();
            var local = SingletonClass<LocalizeSceneManager>.Instance;
            // Localized text is used when any language is listed, except when the only one is
            // Default.
            var isLocalize = local.Languages.Length != 0;
            if (local.Languages.Length == 1 && local.Languages[0] == Localize.LanguageType.Default)
                isLocalize = false;
            // Saved so they can be restored after the loop has moved the scene and step.
            var defaultScene = local.CurrentSceneName;
            var defaultStep = local.CurrentStep;

            var route = cs2Player.GetCs2Data().routePathInfo;
            int nowRoute = route.GetEndRouteIndex();
            var msg = new MessageTextCsScene();
            // The first route node read starts one step below its recorded step; addStep drops to
            // 0 once a step is read, so later nodes start at their recorded step.
            int addStep = 1;

            while (Log.Count < logLimit)
            {
                if (nowRoute < 0)
                    break;

                var routeNode = route.GetRoute(nowRoute);
                if (routeNode == null)
                    break;

                var labelblock = ModuleDalraDor2.DalraDor2.ScriptModelScene.LoadFromLabel(routeNode.SceneName);
                // Route nodes whose scene has no label block are skipped without reading any
                // steps.
                if (labelblock == null)
                {
                    nowRoute--;
                    continue;
                }

                // Labels are named "<scene>.<step>"; the step loop then walks down to 0 by
                // StepLabel(-1).
                labelblock.SetLabel(string.Format("{0}.{1}", routeNode.SceneName, routeNode.Step - addStep));
                local.SetScene(routeNode.SceneName);
                var flow = cs2Player.GetScriptModel().FlowModel;
                List<string> voice = new List<string>();

                for (int step = routeNode.Step - addStep; step >= 0; step--) {

                    if (Log.Count >= logLimit)
                        break;

                    addStep = 0;

                    string message = "";
                    string nameText = null;
                    msg.Clear();
                    voice.Clear();
                    int tipsid = -1;

                    // The localization step is set one below the script step being read, and
                    // GetText below reads from it.
                    local.SetStep(step - 1);

                    while (!labelblock.IsEnd)
                    {
                        string result = labelblock.GetLine();
                        labelblock.StepLine(1);

                        flow.CutComment(ref result);
                        // 空行無視
                        if (string.IsNullOrWhiteSpace(result))
                            continue;

                        string[] dataline = result.Split(new char[] { ' ', '\t' }, System.StringSplitOptions.RemoveEmptyEntries);

                        // A line counts as message text only when the flow model accepts it and
                        // its first token does not start with an ASCII letter or digit. Other
                        // lines fall through to the pcm and mestips checks.
                        if (flow.IsMessageText(result, msg) && dataline.Length > 0 && dataline[0].Length > 0 && CharExtension.IsAsciiLetterOrDigit(dataline[0][0]) == false)
                        {
                            if (msg.IsSetName)
                            {
                                if (isLocalize)
                                    nameText = local.GetText(0, 0);
                                else
                                nameText = msg.NameText;
                            }
                            if (msg.CurrentLine > 0)
                            {
                                string text;
                                if (isLocalize)
                                    text = local.GetText(msg.CurrentLine, 0);
                                else
                                    text = msg.Text(msg.CurrentLine);
                                message += text;
                                // Each text line ends with \n; unless it already ends in an
                                // IsEndEsc sequence. Example: "Hello" then "Bye\k" give
                                // "Hello\n;Bye\k".
                                if (!LogNode.IsEndEsc(message))
                                {
                                    message += "\\n;";
                                }
                            }

                            continue;
                        }

                        if (dataline.Length >= 2)
                        {
                            if (dataline[0] == "pcm")
                            {
                                // Names that the sound command table recognises are not stored as
                                // voices.
                                if (!cs2Player.GetCs2Data().soundCommand.TryGetCommand(dataline[1]))
                                {
                                    voice.Add(dataline[1]);
                                }
                            }
                            else if (dataline[0] == "mestips")
                            {
                                tipsid = SingletonClass<VariableData>.Instance.GetParamInt(0, dataline[1]);
                            }
                        }
                    }
                    // Steps without message text add nothing, because Add ignores whitespace-only
                    // text.
                    Add(nowRoute, step, message, nameText, voice, tipsid, false);

                    labelblock.StepLabel(-1);
                }

                nowRoute--;
            }

            local.SetScene(defaultScene);
            local.SetStep(defaultStep);

        }

        public void Clear()
        {
            if (Log != null)
            {
                Log.Clear();
            }
        }
    }
}
