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
		/// <summary>
		/// Points Application.dataPath at &lt;game&gt;/Game_Data (so the data root is &lt;game&gt;/DalraDor) and creates the
		/// scene: the main camera with its AspectCamera, Camera2D and Camera3D, a font, the DalraDor object, the managers and
		/// ScriptFlow. Their Awake runs here, their Start on the first frame.
		/// </summary>
		public static void Build(string game)
		{
			Application.dataPath = Path.Combine(Path.GetFullPath(game), "Game_Data").Replace('\\', '/');
			PlayerLoop.RunInitializeOnLoadMethods(typeof(DalraDor).Assembly);

			var main = new GameObject("Main Camera") { tag = "MainCamera" };
			main.AddComponent<Camera>();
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
			new GameObject("DalraDor").AddComponent<DalraDor>();
			new GameObject("Cs2InputManager").AddComponent<Cs2InputManager>();
			new GameObject("AudioManager").AddComponent<AudioManager>();
			new GameObject("EmojiManager").AddComponent<EmojiManager>();
			new GameObject("MessageManager").AddComponent<MessageManager>();
			new GameObject("VideoPlayerManager").AddComponent<Video.VideoPlayerManager>();
			new GameObject("ScriptFlow").AddComponent<ScriptFlow>();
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
		const string Usage = "usage: host <game folder> [--frames N] [--key F:KEY]... [--click F:X,Y]...";

		static int Main(string[] args)
		{
			string game = null;
			int frames = -1;
			var input = new Dictionary<int, List<Action>>();
			try
			{
				for (int i = 0; i < args.Length; i++)
				{
					switch (args[i])
					{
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

			GameHost.Build(game);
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
