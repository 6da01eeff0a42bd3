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
			// The CS2 scene button covers the screen around the world origin; clicks are cast through this camera.
			var mainCamera = main.AddComponent<Camera>();
			(mainCamera.orthographic, mainCamera.orthographicSize) = (true, 360);
			main.AddComponent<AspectCamera>();
			// Lua UI objects sit on the 2D layer set with the screen's top left at the world origin (y down the screen is down
			// in the world); their clicks are cast through this camera, over a 1280x720 screen as Develop/VramView.cs places its own.
			var camera2D = new GameObject("Camera2D").AddComponent<Camera>();
			camera2D.transform.position = new Vector3(640, -360, -10);
			(camera2D.orthographic, camera2D.orthographicSize) = (true, 360);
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
			BuildAddOn();
		}

		/// <summary>
		/// The scene's AddOn object (FES execaddon and messagebox find add-ons under it by name): one hidden child per add-on
		/// with its component and the children it looks up by name, buttons wired to its handlers as the editor would. UI
		/// positions are screen pixels (the stand-in's EventSystem hits a control inside its RectTransform).
		/// </summary>
		static void BuildAddOn()
		{
			var root = new GameObject("AddOn").transform;

			var message = AddOnChild<AddOn.MessageBoxDialog>(root, "MessageBoxDialog");
			message.gameObject.AddComponent<UnityEngine.UI.CanvasScaler>();
			Ui<RectTransform>(message, "MessageBox", 640, 360, 640, 320);
			Ui<UnityEngine.UI.Text>(message, "Title");
			Ui<UnityEngine.UI.Text>(message, "Message");
			UiButton(message, "OK", 540, 300, message.OnOK);
			UiButton(message, "Cancel", 740, 300, message.OnCancel);

			var input = AddOnChild<AddOn.InputTextDialog>(root, "InputTextDialog");
			input.gameObject.AddComponent<UnityEngine.UI.CanvasScaler>();
			UiButton(Ui<RectTransform>(input, "InputText", 640, 360, 640, 320), "OK", 540, 300, input.OnOK);
			UiButton(input, "Cancel", 740, 300, input.OnCancel);
			Ui<UnityEngine.UI.InputField>(input, "InputField", 640, 400, 480, 48);
			Ui<UnityEngine.UI.Text>(input, "Title");

			var tweet = AddOnChild<AddOn.TweetDialog>(root, "TweetDialog");
			tweet.gameObject.AddComponent<UnityEngine.UI.CanvasScaler>();
			var edit = Ui<RectTransform>(tweet, "EditDialog", 640, 360, 800, 480);
			Ui<UnityEngine.UI.InputField>(edit, "Message", 640, 440, 600, 120).onEndEdit.AddListener(_ => tweet.ValueChangeCheck());
			Ui<UnityEngine.UI.Image>(edit, "ImageCapture");
			Ui<UnityEngine.UI.Text>(edit, "Remain");
			UiButton(edit, "Tweet", 540, 300, tweet.OnTweet);
			UiButton(edit, "Cancel", 740, 300, tweet.OnCancel);
			var pin = Ui<RectTransform>(tweet, "InputPin", 640, 360, 640, 320);
			Ui<UnityEngine.UI.InputField>(pin, "EditPin", 640, 400, 300, 48);
			UiButton(pin, "OK", 540, 300, tweet.OnPinOk);
			UiButton(pin, "Cancel", 740, 300, tweet.OnPinCancel);
			var error = Ui<RectTransform>(tweet, "ErrorMessage", 640, 360, 640, 320);
			Ui<UnityEngine.UI.Text>(error, "ErrorText");
			UiButton(error, "OK", 640, 300, tweet.OnErrorOK);

			var download = AddOnChild<AddOn.DownloadPackages>(root, "DownloadPackages");
			var box = Ui<AddOn.Download.MessageBox>(download, "Message");
			var boxOC = Ui<AddOn.Download.MessageBoxOC>(download, "MessageOC");
			UiButton(boxOC, "OK", 540, 300, boxOC.OnOK);
			UiButton(boxOC, "Cancel", 740, 300, boxOC.OnCancel);
			var boxO = Ui<AddOn.Download.MessageBoxO>(download, "MessageO");
			UiButton(boxO, "OK", 640, 300, boxO.OnOK);
			var progress = Ui<AddOn.Download.Progress>(download, "Progress");
			UiButton(progress, "Cancel", 640, 300, progress.OnCancel);
			foreach (var name in new[] { "Current", "Max" }) Ui<UnityEngine.UI.Text>(progress, name);
			Ui<UnityEngine.UI.Image>(progress, "Progress");
			foreach (Component b in new Component[] { box, boxOC, boxO, progress })
			{
				Ui<UnityEngine.UI.Text>(b, "Title");
				Ui<UnityEngine.UI.Text>(b, "Message");
				b.gameObject.SetActive(false);
			}

			// LP02MiniGameObject is internal to the engine's assembly (a Unity scene refers to it all the same).
			AddOnChild<AddOn.AddOnGameObject>(root, "LP02MiniGameObject", typeof(DalraDor).Assembly.GetType("DalraDor.AddOn.LP02MiniGameObject"));
		}

		static T AddOnChild<T>(Transform root, string name, Type type = null) where T : Component
		{
			var go = new GameObject(name);
			go.AddComponent<RectTransform>();
			go.transform.SetParent(root, false);
			go.SetActive(false);
			return (T)go.AddComponent(type ?? typeof(T));
		}

		static T Ui<T>(Component parent, string name, float x = 0, float y = 0, float width = 0, float height = 0) where T : Component
		{
			var go = new GameObject(name);
			var rect = go.AddComponent<RectTransform>();
			rect.SetParent(parent.transform, false);
			rect.position = new Vector3(x, y, 0);
			rect.sizeDelta = new Vector2(width, height);
			return go.GetComponent<T>() ?? go.AddComponent<T>();
		}

		static void UiButton(Component parent, string name, float x, float y, UnityEngine.Events.UnityAction onClick)
		{
			Ui<UnityEngine.UI.Button>(parent, name, x, y, 160, 48).onClick.AddListener(onClick);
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

			// Visual status sets its localPosition from the centre of the screen to its top left corner: it sits in a canvas
			// at the centre, its pivot at its top left, and starts where its Start puts it (the top left of the screen).
			var canvas = new GameObject("Canvas").AddComponent<RectTransform>();
			canvas.position = new Vector3(640, 360, 0);
			var status = new GameObject("VisualStatus");
			status.SetActive(false);
			var statusRect = status.AddComponent<RectTransform>();
			(statusRect.sizeDelta, statusRect.pivot) = (new Vector2(480, 320), new Vector2(0, 1));
			statusRect.SetParent(canvas, false);
			statusRect.localPosition = new Vector3(-640, 360, 0);
			var view = status.AddComponent<VisualStatusView>();
			view.children = new UnityUI.InputVector[Enum.GetValues<VisualStatusType>().Length];
			for (int v = 0; v < view.children.Length; v++)
			{
				var vector = view.children[v] = Ui<UnityUI.InputVector>(status.transform, ((VisualStatusType)v).ToString());
				vector.InputID = v;
				vector.children = new UnityUI.InputNumber[3];
				for (int i = 0; i < 3; i++)
				{
					vector.children[i] = Ui<UnityEngine.UI.InputField>(vector, "xyz".Substring(i, 1), 160 + 100 * i, 600 - 40 * v, 80, 24).gameObject.AddComponent<UnityUI.InputNumber>();
					vector.children[i].InputID = i;
				}
			}
			var texts = Array.ConvertAll(new[] { "Text", "File", "Color", "Tone", "Display", "Target" }, name => Ui<UnityEngine.UI.Text>(status.transform, name));
			(view.ViewText, view.ViewFile, view.ViewColor, view.ViewTone, view.ViewDisplay, view.ViewTarget) = (texts[0], texts[1], texts[2], texts[3], texts[4], texts[5]);
			var bank = Ui<UnityUI.SelectBank>(status.transform, "SelectBank");
			(bank.VisualStatusView, bank.Buttons) = (view, Buttons(bank.gameObject, 32, 30, 670));
			var target = Ui<UnityUI.SelectTargetStatus>(status.transform, "SelectTargetStatus");
			(target.VisualStatusView, target.SelectBank, target.Buttons) = (view, bank, Buttons(target.gameObject, 7, 60, 700));
			dalrador.VisualStatusViewObject = status;

			var log = new GameObject("MessageLog");
			log.AddComponent<DebugMessageView>();
			Ui<UnityEngine.UI.Text>(log.transform, "Text");
			dalrador.MessageLogViewObject = log;
		}

		/// <summary>
		/// Buttons whose InputID is their place (a target or a bank), width wide from the left of the screen in rows of 16 from
		/// y down; a click on one calls its OnButtonDown, as the editor wires a Button.
		/// </summary>
		static UnityUI.SelectButton[] Buttons(GameObject parent, int count, float width, float y)
		{
			var buttons = new UnityUI.SelectButton[count];
			for (int i = 0; i < count; i++)
			{
				var button = Ui<UnityEngine.UI.Button>(parent.transform, "Button" + i, width * (i % 16 + 0.5f), y - 30 * (i / 16), width, 24);
				buttons[i] = button.gameObject.AddComponent<UnityUI.SelectButton>();
				buttons[i].InputID = i;
				button.onClick.AddListener(buttons[i].OnButtonDown);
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
