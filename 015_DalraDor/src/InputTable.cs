using System.Collections.Generic;
using System.Linq;
using DalraDor.File;

namespace DalraDor
{
    /// <summary>
    /// アクションの名称とID
    /// </summary>
    public class InputTable
    {

#if true
        /// <summary>
        /// 入力割り当てテーブル.
        /// </summary>
        private Dictionary<string, KEY> KeyNameTable = System.Enum.GetValues<KEY>().ToDictionary(key => key.ToString());

        /// <summary>
        /// "型名.値名" (Key.Enter, InputMouseButton.Left, InputGamepadButton.South, InputGesture.MoveUp) から割り当てへ.
        /// </summary>
        private Dictionary<string, object> AssignNameTable = new[] { typeof(UnityEngine.InputSystem.Key), typeof(Input.InputMouseButton), typeof(Input.InputGamepadButton), typeof(Input.InputGesture) }
            .SelectMany(type => System.Enum.GetNames(type).Select(name => (type.Name + "." + name, System.Enum.Parse(type, name)))).ToDictionary(pair => pair.Item1, pair => pair.Item2);

        /// <summary>
        /// KEY に対応する Assign 一覧
        /// </summary>
        public Dictionary<KEY, List<object>> KeyAssigns { get; private set; } = new Dictionary<KEY, List<object>>();

        /// <summary>
        /// 設定ファイルからのロード.
        /// </summary>
        public void LoadTable()
        {
            using(var file = PackageManager.Instance.SearchFile("config/keyset.yaml", true))
            {
                if(file != null)
                {
                    string content = file.ReadString();
                    if(content != null)
                    {
                        var node = Utility.ParserYaml.ParseYaml(content, null);
                        SetKeyAssign(node);
                    }
                }
            }

            // 読み込んだデータが無い場合はデフォルト状態に設定.
            if(KeyAssigns.Count == 0)
            {
                SetDefaultAssign();
            }
        }

        /// <summary>
        /// key に対応する割り当て済みデータ一覧を返す.
        /// </summary>
        public List<object> SearchAssign(KEY key)
        {
            if(!KeyAssigns.ContainsKey(key))
            {
                return null;
            }
            return KeyAssigns[key];
        }

        /// <summary>
        /// 文字列から KEY を検索して訂正.
        /// </summary>
        private void SetKeyAssign(Utility.NodeObject nodeobj)
        {
            var table_token = nodeobj["table"];
            if(table_token != null)
            {
                Utility.NodeArray table_array = table_token as Utility.NodeArray;
                if(table_array != null)
                {
                    foreach(var item in table_array)
                    {
                        Utility.NodeObject obj = item as Utility.NodeObject;
                        if(obj != null)
                        {
                            var key_token = obj["key"] as Utility.NodeStringValue;
                            if(key_token != null)
                            {
                                var key = SearchKey(key_token.StringValue);
                                if(key != KEY.Unknown)
                                {
                                    // キーを探して登録する.
                                    if(!KeyAssigns.ContainsKey(key))
                                    {
                                        List<object> assigns = new List<object>();

                                        // Assign をリストに追加
                                        var assign_token = obj["assign"] as Utility.NodeArray;
                                        if(assign_token != null)
                                        {

                                            foreach(var assign in assign_token)
                                            {
                                                Utility.NodeStringValue word_token = assign as Utility.NodeStringValue;
                                                if (word_token != null)
                                                {
                                                    assigns.Add(SearchAssign(word_token.StringValue));
                                                }
                                            }
                                        }

                                        KeyAssigns.Add(key, assigns);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        private KEY SearchKey(string name)
        {
            if(!KeyNameTable.ContainsKey(name))
            {
                return KEY.Unknown;
            }
            return KeyNameTable[name];
        }

        private object SearchAssign(string name)
        {
            if(!AssignNameTable.ContainsKey(name))
            {
                return UnityEngine.InputSystem.Key.None;
            }
            return AssignNameTable[name];
        }

        /// <summary>
        /// デフォルトに戻す.
        /// </summary>
        private void SetDefaultAssign()
        {
            //
            // 論理キー割り当てではない、 KEY.Unknown の所は使用されない
            //
            KeyAssigns.Add(KEY.Unknown, new List<object>());

            //////////////////////////////////////////////////////////////////////////////

            KeyAssigns.Add(KEY.Decide, new List<object>()
                {
                    UnityEngine.InputSystem.Key.Enter,
                    UnityEngine.InputSystem.Key.NumpadEnter,
                    UnityEngine.InputSystem.Key.Space,
                    Input.InputGamepadButton.South,
                    Input.InputGamepadButton.LeftTrigger,
                });
            KeyAssigns.Add(KEY.DecideMouse, new List<object>()
                {
                    Input.InputMouseButton.Left,
                });
            KeyAssigns.Add(KEY.Cancel, new List<object>()
                {
                    Input.InputMouseButton.Right,
                    UnityEngine.InputSystem.Key.Escape,
                    Input.InputGamepadButton.East,
                });
            KeyAssigns.Add(KEY.SkipForce, new List<object>()
                {
                    UnityEngine.InputSystem.Key.LeftCtrl,
                    UnityEngine.InputSystem.Key.RightCtrl,
                });

            KeyAssigns.Add(KEY.ScrollUp, new List<object>()
                {
                    UnityEngine.InputSystem.Key.PageUp,
                    Input.InputGamepadButton.North,
                });
            KeyAssigns.Add(KEY.ScrollDown, new List<object>()
                {
                    UnityEngine.InputSystem.Key.PageDown,
                });

            KeyAssigns.Add(KEY.Up, new List<object>()
                {
                    UnityEngine.InputSystem.Key.UpArrow,
                    Input.InputGamepadButton.Up,
                });
            KeyAssigns.Add(KEY.Down, new List<object>()
                {
                    UnityEngine.InputSystem.Key.DownArrow,
                    Input.InputGamepadButton.Down,
                });
            KeyAssigns.Add(KEY.Left, new List<object>()
                {
                    UnityEngine.InputSystem.Key.LeftArrow,
                    Input.InputGamepadButton.Left,
                });
            KeyAssigns.Add(KEY.Right, new List<object>()
                {
                    UnityEngine.InputSystem.Key.RightArrow,
                    Input.InputGamepadButton.Right,
                });
            KeyAssigns.Add(KEY.LeftStick, new List<object>()
                {
                    Input.InputGamepadButton.LeftStick,
                });
            KeyAssigns.Add(KEY.RightStick, new List<object>()
                {
                    Input.InputGamepadButton.RightStick,
                });

            KeyAssigns.Add(KEY.OpenMenu, new List<object>()
                {
                    UnityEngine.InputSystem.Key.Backspace,
                    Input.InputGamepadButton.West,
                });
            KeyAssigns.Add(KEY.Back, new List<object>()
                {
                    Input.InputGamepadButton.LeftShoulder,
                });
            KeyAssigns.Add(KEY.Jump, new List<object>()
                {
                    Input.InputGamepadButton.RightShoulder,
                });
            KeyAssigns.Add(KEY.Voice, new List<object>()
                {
                    Input.InputGamepadButton.RightTrigger,
                });

            //////////////////////////////////////////////////////////////////////////////

            KeyAssigns.Add(KEY.QuickSave, new List<object>()
                {
                    UnityEngine.InputSystem.Key.F1,
                    Input.InputGamepadButton.Start,
                });
            KeyAssigns.Add(KEY.QuickLoad, new List<object>()
                {
                    UnityEngine.InputSystem.Key.F2,
                    Input.InputGamepadButton.Select,
                });

            KeyAssigns.Add(KEY.ButtonL1, new List<object>()// 左寄りの選択肢を優先選択する
                {
                    UnityEngine.InputSystem.Key.Digit1,
                    Input.InputGamepadButton.LeftShoulder,
                });
            KeyAssigns.Add(KEY.ButtonR1, new List<object>()// 右寄りの選択肢を優先選択する
                {
                    UnityEngine.InputSystem.Key.Digit2,
                    Input.InputGamepadButton.RightShoulder,
                });
            KeyAssigns.Add(KEY.Pause, new List<object>()
                {
                    UnityEngine.InputSystem.Key.Q,
                });
            KeyAssigns.Add(KEY.Copy, new List<object>()
                {
                    UnityEngine.InputSystem.Key.C,
                });
        }
#endif

        public enum KEY
        {
            /// <summary>
            /// 未知のキー
            /// </summary>
            Unknown = -1,

            /// <summary>
            /// アクションシーンで、決定として使用するキー
            /// </summary>
            Decide = 0,

            /// <summary>
            /// アクションシーンで、キャンセルとして使用するキー
            /// </summary>
            Cancel,

            /// <summary>
            /// スキャンスキップやクリック等が対象とするキー
            /// </summary>
            Next,

            /// <summary>
            /// 上方向へカーソル移動させるキー.
            /// </summary>
            Up,

            /// <summary>
            /// 下方向へカーソル移動させるキー.
            /// </summary>
            Down,

            /// <summary>
            /// 左方向へカーソル移動させるキー
            /// </summary>
            Left,

            /// <summary>
            /// 右方向へカーソル移動させるキー.
            /// </summary>
            Right,

            /// <summary>
            /// ユーザインターフェースを隠しているかどうかを返す 0 or 1
            /// </summary>
            UserInterfaceLimit,

            /// <summary>
            /// ウィンドウを上方向へスクロールさせるキー.
            /// </summary>
            ScrollUp,

            /// <summary>
            /// ウィンドウを下方向へスクロールさせるキー.
            /// </summary>
            ScrollDown,

            /// <summary>
            /// ウィンドウを隠すキー.
            /// </summary>
            HideWindow,

            /// <summary>
            /// 強制スキップ.
            /// </summary>
            SkipForce,

            /// <summary>
            /// メニューを開くキー.
            /// </summary>
            OpenMenu,

            /// <summary>
            /// バックログを開くキー.
            /// </summary>
            BackLog,

            /// <summary>
            /// 一手戻すキー
            /// </summary>
            Back,

            /// <summary>
            /// タイトルに移動させるキー
            /// </summary>
            Jump,

            /// <summary>
            /// 音声を再生させるキー
            /// </summary>
            Voice,

            /// <summary>
            /// クイックセーブさせるキー
            /// </summary>
            QuickSave,

            /// <summary>
            /// クイックロード(前回ロード)させるキー
            /// </summary>
            QuickLoad,

            /// <summary>
            /// セーブさせるキー
            /// </summary>
            Save,
            
            /// <summary>
            /// ロードさせるキー
            /// </summary>
            Load,

            /// <summary>
            /// 他画面から戻ってきたときにセーブ画面をデフォルトで表示したいので追加. Load2 も追加.
            /// </summary>
            Save2,

            Load2,

            /// <summary>
            /// コンフィグさせるキー
            /// </summary>
            Config,

            /// <summary>
            /// オートさせるキー
            /// </summary>
            Auto,

            /// <summary>
            /// スキップさせるキー
            /// </summary>
            Skip,

            /// <summary>
            /// ログツールを使用できるキー
            /// </summary>
            Shortcut,

            /// <summary>
            /// 言語を切り替えるキー
            /// </summary>
            Language,

            /// <summary>
            /// スクリーンショットを保存するキー
            /// </summary>
            Screen,

            /// <summary>
            /// 終了させるキー
            /// </summary>
            Quit,

            /// <summary>
            /// PCに於ける、左ボタンの誤ったマッピングを修正する為のキー
            /// </summary>
            ButtonL1,

            /// <summary>
            /// PCに於ける、右ボタンの誤ったマッピングを修正する為のキー
            /// </summary>
            ButtonR1,

            /// <summary>
            /// 決定に使用するマウスキーを設定するキー.
            /// マウスで左クリックを決定キーとしている際のみ、これを Pause として使用する.
            /// </summary>
            DecideMouse,

            /// <summary>
            /// ウィンドウ最小化させるキー
            /// </summary>
            Minimize,

            /// <summary>
            /// ポーズメニューを表示させるキー.
            /// </summary>
            Pause,

            /// <summary>
            /// タイトルに戻るキー.
            /// </summary>
            Title,

            /// <summary>
            /// コピー
            /// </summary>
            Copy,

            /// <summary>
            /// 選択してコピー
            /// </summary>
            M2Copy,

            /// <summary>
            /// メニューを閉じるキー.
            /// </summary>
            CloseMenu,

            // GamePad 専用に変更

            /// <summary>
            /// スティック左. システムがゲームパッドの入力を登録する用に変更されているので使われない.
            /// </summary>
            LeftStick,
            
            /// <summary>
            /// スティック右. システムがゲームパッドの入力を登録する用に変更されているので使われない.
            /// </summary>
            RightStick,
        }
    }
}
