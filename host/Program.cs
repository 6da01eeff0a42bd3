// Plays Unity's part for the engine and no more: the data path, the scene objects the code looks up, and the player
// loop with input queued for given frames.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.InputSystem;

namespace DalraDor.Host
{
	public static class GameHost
	{
		/// <summary>The scene objects that can boot the game (a scene holds one): ScriptFlow, or a test harness.</summary>
		public static readonly Type[] Boots = { typeof(ScriptFlow), typeof(TestFes), typeof(LP02MiniGameTest) };

		/// <summary>
		/// Points Application.dataPath at &lt;game&gt;/Game_Data (so the data root is &lt;game&gt;/DalraDor) and creates the
		/// scene: the main camera with its AspectCamera, Camera2D and Camera3D, a font, the DalraDor object with its develop
		/// views, the managers and the object that boots the game (one of Boots, ScriptFlow when none is given). Their Awake
		/// runs here, their Start on the first frame.
		/// </summary>
		public static void Build(string game, Type boot = null)
		{
			Application.dataPath = Path.Combine(Path.GetFullPath(game), "Game_Data").Replace('\\', '/');
			PlayerLoop.RunInitializeOnLoadMethods(typeof(DalraDor).Assembly);

			var main = new GameObject("Main Camera") { tag = "MainCamera" };
			main.AddComponent<Camera>();
			main.AddComponent<AspectCamera>();
			new GameObject("Camera2D").AddComponent<Camera>();
			new GameObject("Camera3D").AddComponent<Camera>();
			// The scene's font, with a blank asset (a built game has one made in the editor).
			var font = new GameObject("Font").AddComponent<Text.TextMeshProFont>();
			(font.DisplayName, font.FontKeyName) = ("default", "default");
			font.Asset = new TMPro.TMP_FontAsset { name = "default", faceInfo = new UnityEngine.TextCore.FaceInfo { familyName = "default", pointSize = 32, lineHeight = 40 } };
			BuildDevelopViews(new GameObject("DalraDor").AddComponent<DalraDor>());
			new GameObject("Cs2InputManager").AddComponent<Cs2InputManager>();
			new GameObject("AudioManager").AddComponent<AudioManager>();
			new GameObject("EmojiManager").AddComponent<EmojiManager>();
			new GameObject("MessageManager").AddComponent<MessageManager>();
			new GameObject("VideoPlayerManager").AddComponent<Video.VideoPlayerManager>();
			boot ??= typeof(ScriptFlow);
			new GameObject(boot.Name).AddComponent(boot);
		}

		/// <summary>
		/// The develop views that DevelopManager takes from the DalraDor object, with the children each one looks up. Scene
		/// select and visual status start hidden (S and Q open them; visual status wakes when first shown), the message log
		/// shows its messages in its Text.
		/// </summary>
		static void BuildDevelopViews(DalraDor dalrador)
		{
			var select = new GameObject("SceneSelect");
			select.SetActive(false);
			select.AddComponent<RectTransform>().sizeDelta = new Vector2(160, 400);
			select.AddComponent<SceneSelectView>();
			dalrador.SceneSelectObject = select;

			var status = new GameObject("VisualStatus");
			status.SetActive(false);
			status.AddComponent<RectTransform>().sizeDelta = new Vector2(480, 320);
			var view = status.AddComponent<VisualStatusView>();
			view.children = new UnityUI.InputVector[Enum.GetValues<VisualStatusType>().Length];
			for (int v = 0; v < view.children.Length; v++)
			{
				var vector = view.children[v] = Child<UnityUI.InputVector>(status, ((VisualStatusType)v).ToString());
				vector.InputID = v;
				vector.children = new UnityUI.InputNumber[3];
				for (int i = 0; i < 3; i++)
				{
					vector.children[i] = Child<UnityEngine.UI.InputField>(vector.gameObject, "xyz".Substring(i, 1)).gameObject.AddComponent<UnityUI.InputNumber>();
					vector.children[i].InputID = i;
				}
			}
			var texts = Array.ConvertAll(new[] { "Text", "File", "Color", "Tone", "Display", "Target" }, name => Child<UnityEngine.UI.Text>(status, name));
			(view.ViewText, view.ViewFile, view.ViewColor, view.ViewTone, view.ViewDisplay, view.ViewTarget) = (texts[0], texts[1], texts[2], texts[3], texts[4], texts[5]);
			var bank = Child<UnityUI.SelectBank>(status, "SelectBank");
			(bank.VisualStatusView, bank.Buttons) = (view, Buttons(bank.gameObject, 32));
			var target = Child<UnityUI.SelectTargetStatus>(status, "SelectTargetStatus");
			(target.VisualStatusView, target.SelectBank, target.Buttons) = (view, bank, Buttons(target.gameObject, 7));
			dalrador.VisualStatusViewObject = status;

			var log = new GameObject("MessageLog");
			log.AddComponent<DebugMessageView>();
			Child<UnityEngine.UI.Text>(log, "Text");
			dalrador.MessageLogViewObject = log;
		}

		static T Child<T>(GameObject parent, string name) where T : Component
		{
			var child = new GameObject(name);
			child.transform.SetParent(parent.transform, false);
			return child.AddComponent<T>();
		}

		/// <summary>Buttons whose InputID is their place (a target or a bank); a click on one calls its OnButtonDown.</summary>
		static UnityUI.SelectButton[] Buttons(GameObject parent, int count)
		{
			var buttons = new UnityUI.SelectButton[count];
			for (int i = 0; i < count; i++)
			{
				buttons[i] = Child<UnityUI.SelectButton>(parent, "Button" + i);
				buttons[i].InputID = i;
			}
			return buttons;
		}

		/// <summary>
		/// Runs frames until the game quits or maxFrames have run (no limit when negative); input[f] runs before frame
		/// f (1 = the first). Returns the number of frames run.
		/// </summary>
		public static int Run(int maxFrames, IReadOnlyDictionary<int, List<Action>> input = null)
		{
			int frame = 0;
			while (maxFrames < 0 || frame < maxFrames)
			{
				frame++;
				if (input != null && input.TryGetValue(frame, out var actions)) foreach (var a in actions) a();
				if (!PlayerLoop.RunFrame()) break;
			}
			return frame;
		}

		/// <summary>Presses a key before frame f and releases it before the next one.</summary>
		public static void QueueKey(Dictionary<int, List<Action>> input, int f, Key key)
		{
			Add(input, f, () => Keyboard.current.Press(key));
			Add(input, f + 1, () => Keyboard.current.Release(key));
		}

		/// <summary>Moves the pointer to (x, y) (screen pixels, origin bottom left) and clicks the left button there.</summary>
		public static void QueueClick(Dictionary<int, List<Action>> input, int f, Vector2 position)
		{
			Add(input, f, () => { Mouse.current.Move(position); Mouse.current.leftButton.Press(); });
			Add(input, f + 1, () => Mouse.current.leftButton.Release());
		}

		static void Add(Dictionary<int, List<Action>> input, int f, Action a)
		{
			if (!input.TryGetValue(f, out var list)) input[f] = list = new List<Action>();
			list.Add(a);
		}
	}

	static class Program
	{
		const string Usage = "usage: host <game folder> [--boot ScriptFlow|TestFes|LP02MiniGameTest] [--frames N] [--key F:KEY]... [--click F:X,Y]...";

		static int Main(string[] args)
		{
			string game = null;
			Type boot = null;
			int frames = -1;
			var input = new Dictionary<int, List<Action>>();
			try
			{
				for (int i = 0; i < args.Length; i++)
				{
					switch (args[i])
					{
						case "--boot":
							boot = Array.Find(GameHost.Boots, t => t.Name == args[i + 1]) ?? throw new FormatException("unknown boot " + args[i + 1]);
							i++;
							break;
						case "--frames": frames = int.Parse(args[++i], CultureInfo.InvariantCulture); break;
						case "--key":
							{
								var (f, rest) = SplitFrame(args[++i]);
								GameHost.QueueKey(input, f, Enum.Parse<Key>(rest, true));
								break;
							}
						case "--click":
							{
								var (f, rest) = SplitFrame(args[++i]);
								var xy = rest.Split(',');
								GameHost.QueueClick(input, f, new Vector2(float.Parse(xy[0], CultureInfo.InvariantCulture), float.Parse(xy[1], CultureInfo.InvariantCulture)));
								break;
							}
						default:
							if (game != null || args[i].StartsWith("--")) throw new FormatException("unknown argument " + args[i]);
							game = args[i];
							break;
					}
				}
			}
			catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is IndexOutOfRangeException || ex is OverflowException)
			{
				Console.Error.WriteLine(ex.Message);
				game = null;
			}
			if (game == null || !Directory.Exists(game))
			{
				Console.Error.WriteLine(game == null ? Usage : "no game folder " + game);
				return 2;
			}

			GameHost.Build(game, boot);
			int run = GameHost.Run(frames, input);
			Console.WriteLine(PlayerLoop.IsQuitting ? $"host: the game quit at frame {run}" : $"host: stopped after {run} frames");
			if (PlayerLoop.Errors.Count > 0) Console.WriteLine($"host: {PlayerLoop.Errors.Count} exception(s) logged");
			return PlayerLoop.Errors.Count > 0 ? 1 : 0;
		}

		static (int, string) SplitFrame(string arg)
		{
			int colon = arg.IndexOf(':');
			if (colon <= 0) throw new FormatException("expected F:VALUE, got " + arg);
			return (int.Parse(arg.Substring(0, colon), CultureInfo.InvariantCulture), arg.Substring(colon + 1));
		}
	}
}
