using System.Collections.Generic;
using UnityEngine;
using DalraDor.Config;
using DalraDor.File;
using DalraDor.Status;
using EmoteRuntime;

namespace DalraDor.Emote
{
    /// <summary>
    /// Engine side of the E-mote character player: one player per bank (face windows are banks from
    /// 100), keeping what the emote planes set and read (file, tone, placement, lip-sync tables and
    /// time, colour mode, clip rect, speeds and scales). Drawing is the renderer's (EmotePlayer).
    /// </summary>
    public class EmoteManager
    {
        public enum COLORMODE
        {
            COLOR_NORM,
            COLOR_MONO,
            COLOR_NP,
            COLOR_SEPIA,
        }

        /// <summary>
        /// State of one bank.
        /// </summary>
        public class Player
        {
            public string File = "";
            public EmotePlayer Renderer;
            public GameObject Object;
            public Color Tone = Color.white;
            public Vector3 Position;
            public Vector3 Rotate;
            public Vector3 Scale = Vector3.one;
            public int SoundID = -1;
            public byte[] Lpb;
            public byte[] Dbt;
            public byte[] Plv;
            public string Csv;
            public bool IsLipPlaying;
            public int PassTime;
            public bool IsLipEnabled = true;
            public bool IsBlinkEnabled = true;
            public bool IsEffEnabled = true;
            public string Body = "";
            public COLORMODE ColorMode = COLORMODE.COLOR_NORM;
            public Rect ClipRect;
            public float FrameSpeed = 1f;
            public Dictionary<string, float> PartFrameSpeed = new Dictionary<string, float>();
            public float PrmScale = 1f;
            public Dictionary<string, float> PartPrmScale = new Dictionary<string, float>();
            public HashSet<string> PausedInertia = new HashSet<string>();
            public int LinkBank = -1;
            public bool IsLinkPlaying;
        }

        private const int FaceBank = 100;
        private const string BodyFade = "body";

        private readonly Dictionary<int, Player> players = new Dictionary<int, Player>();
        private uint lastFrame;
        private bool isDrawn;

        /// <summary>
        /// The bank's player, or null when the bank was never used.
        /// </summary>
        public Player this[int bank] => players.TryGetValue(bank, out var player) ? player : null;

        private Player Get(int bank)
        {
            if (!players.TryGetValue(bank, out var player))
            {
                players[bank] = player = new Player();
            }
            return player;
        }

        /// <summary>
        /// Starts the bank afresh, dropping any file it showed; a face window gets the configured
        /// mask as clip rect.
        /// </summary>
        public void Initialize(int bank)
        {
            SetFile(bank, null);
            players[bank] = new Player();
            ApplyConfig(bank, players[bank]);
        }

        /// <summary>
        /// Sets the config's face window mask (SystemSetting.fmplMaskArea) on every face window bank.
        /// </summary>
        public void ApplyConfig()
        {
            foreach (var pair in players)
            {
                ApplyConfig(pair.Key, pair.Value);
            }
        }

        private void ApplyConfig(int bank, Player player)
        {
            var setting = ConfigData.Instance?.SystemSetting;
            if (bank >= FaceBank && setting != null)
            {
                player.ClipRect = setting.fmplMaskRect;
            }
        }

        /// <summary>
        /// Loads the character file (tag PSZ) into the bank; null or "" only unloads. Lip sync stops
        /// and its time restarts at 0. A file that is not found leaves the bank empty.
        /// </summary>
        public void SetFile(int bank, string name)
        {
            var player = Get(bank);
            if (player.Object != null)
            {
                Object.Destroy(player.Object);
            }
            player.Object = null;
            player.Renderer = null;
            player.File = "";
            player.IsLipPlaying = false;
            player.PassTime = 0;
            if (string.IsNullOrEmpty(name))
            {
                return;
            }
            var data = FileManager.Instance.ReadBytes(FileTag.EmotePsz, name);
            if (data == null)
            {
                return;
            }
            player.File = name;
            player.Renderer = new EmotePlayer(data);
            player.Object = new GameObject("Emote " + name);
        }

        public GameObject GetPlayer(int bank)
        {
            return Get(bank).Object;
        }

        /// <summary>
        /// Returns the bank's settings to their defaults; the file stays loaded.
        /// </summary>
        public void Reset(int bank)
        {
            var old = Get(bank);
            players[bank] = new Player { File = old.File, Renderer = old.Renderer, Object = old.Object };
            ApplyConfig(bank, players[bank]);
        }

        /// <summary>
        /// Advances every bank to the given frame once per frame (further calls in the same frame do
        /// nothing): lip-sync time counts the frames, the renderer runs them at the bank's speed, and a
        /// bank linked to a playing source takes the source's lip sync.
        /// </summary>
        public void Draw(uint frame)
        {
            int frames = isDrawn ? (int)(frame - lastFrame) : 0;
            if (isDrawn && frames == 0)
            {
                return;
            }
            isDrawn = true;
            lastFrame = frame;

            foreach (var player in players.Values)
            {
                if (player.IsLipPlaying)
                {
                    player.PassTime += frames;
                }
                player.Renderer?.Progress(frames * player.FrameSpeed);
            }
            foreach (var player in players.Values)
            {
                if (player.IsLinkPlaying && players.TryGetValue(player.LinkBank, out var linked))
                {
                    linked.IsLipPlaying = player.IsLipPlaying;
                    linked.PassTime = player.PassTime;
                }
            }
        }

        public void SetTone(int bank, Color color)
        {
            Get(bank).Tone = color;
        }

        /// <summary>
        /// Takes the plane's placement (position plus shift, rotation, scale; y down) and puts the
        /// player object there.
        /// </summary>
        public void SetParam(int bank, PlaneVisualStatus status)
        {
            var player = Get(bank);
            player.Position = status.Position + status.Shift;
            player.Rotate = status.Rotate;
            player.Scale = status.Scale;
            if (player.Object != null)
            {
                var transform = player.Object.transform;
                transform.localPosition = new Vector3(player.Position.x, -player.Position.y, 0f);
                transform.localRotation = Quaternion.Euler(player.Rotate);
                transform.localScale = player.Scale;
            }
        }

        public void AttachSoundID(int bank, int id)
        {
            Get(bank).SoundID = id;
        }

        /// <summary>
        /// Replaces the lip-sync tables (LPB, DBT, PLV, CSV); null clears a table.
        /// </summary>
        public void SetAnmTable(int bank, byte[] lpb, byte[] dbt, byte[] plv, string csv)
        {
            var player = Get(bank);
            player.Lpb = lpb;
            player.Dbt = dbt;
            player.Plv = plv;
            player.Csv = csv;
        }

        /// <summary>
        /// Starts lip sync from time 0; with no table set nothing plays.
        /// </summary>
        public void PlayLip(int bank)
        {
            var player = Get(bank);
            player.IsLipPlaying = player.Lpb != null || player.Dbt != null || player.Plv != null || player.Csv != null;
            player.PassTime = 0;
        }

        public void StopLip(int bank)
        {
            Get(bank).IsLipPlaying = false;
        }

        /// <summary>
        /// The voice has ended: lip sync stops and the sound is no longer attached.
        /// </summary>
        public void StopVoice(int bank)
        {
            var player = Get(bank);
            player.IsLipPlaying = false;
            player.SoundID = -1;
        }

        public void SetAnmPassTime(int bank, int pass)
        {
            Get(bank).PassTime = pass;
        }

        public int GetAnmPassTime(int bank)
        {
            return Get(bank).PassTime;
        }

        public Vector3 GetAttribute(int bank, int no)
        {
            return Get(bank).Renderer?.GetAttribute(no) ?? Vector3.zero;
        }

        /// <summary>
        /// True while a body change fades in; fade is 1 then, else 0.
        /// </summary>
        public bool IsFade(int bank, out int fade)
        {
            var renderer = Get(bank).Renderer;
            fade = (renderer != null && renderer.IsPlaying(BodyFade)) ? 1 : 0;
            return fade != 0;
        }

        /// <summary>
        /// Sets the body; with eff (the plane is shown) and effects enabled the change fades in.
        /// </summary>
        public void SetBody(int bank, string name, bool eff)
        {
            var player = Get(bank);
            player.Body = name ?? "";
            if (eff && player.IsEffEnabled)
            {
                player.Renderer?.Play(BodyFade);
            }
        }

        public void EnableEff(int bank, bool enable)
        {
            Get(bank).IsEffEnabled = enable;
        }

        /// <summary>
        /// True while a motion, spline or body fade is playing and effects are enabled.
        /// </summary>
        public bool IsEff(int bank)
        {
            var player = Get(bank);
            return player.IsEffEnabled && player.Renderer != null && player.Renderer.IsAnimating;
        }

        public void SetFrameSpeedAll(int bank, float speed)
        {
            var player = Get(bank);
            player.FrameSpeed = speed;
            player.PartFrameSpeed.Clear();
        }

        public void SetFrameSpeed(int bank, string part, float speed)
        {
            Get(bank).PartFrameSpeed[part] = speed;
        }

        public void SetPrmScaleAll(int bank, float scale)
        {
            var player = Get(bank);
            player.PrmScale = scale;
            player.PartPrmScale.Clear();
        }

        public void SetPrmScale(int bank, string part, float scale)
        {
            Get(bank).PartPrmScale[part] = scale;
        }

        public void ResetPrmScaleAll(int bank)
        {
            SetPrmScaleAll(bank, 1f);
        }

        public void ResetPauseInertia(int bank)
        {
            Get(bank).PausedInertia.Clear();
        }

        public void PauseInertia(int bank, string part, bool pause)
        {
            var paused = Get(bank).PausedInertia;
            if (pause)
            {
                paused.Add(part);
            }
            else
            {
                paused.Remove(part);
            }
        }

        public void EnableBlink(int bank, bool enable)
        {
            Get(bank).IsBlinkEnabled = enable;
        }

        public void EnableLip(int bank, bool enable)
        {
            Get(bank).IsLipEnabled = enable;
        }

        public void PlaySpline(int bank, string tag)
        {
            Get(bank).Renderer?.Play(tag);
        }

        public void PlayMotion(int bank, string motion)
        {
            Get(bank).Renderer?.Play(motion);
        }

        public void SetColorMode(int bank, COLORMODE mode)
        {
            Get(bank).ColorMode = mode;
        }

        public void SetClipRect(int bank, Rect clipRect)
        {
            Get(bank).ClipRect = clipRect;
        }

        /// <summary>
        /// Links the destination bank to the source: while the source plays its link, the
        /// destination's lip sync follows the source's.
        /// </summary>
        public void LinkAnimation(int src, int dst)
        {
            Get(src).LinkBank = dst;
        }

        public void PlayLinkAnimation(int bank, bool play)
        {
            Get(bank).IsLinkPlaying = play;
        }

        /// <summary>
        /// A copy of the renderer's variables, or null with no file loaded.
        /// </summary>
        public Dictionary<string, float> GetCurrentVariables(int bank)
        {
            var renderer = Get(bank).Renderer;
            return renderer != null ? new Dictionary<string, float>(renderer.Variables) : null;
        }
    }
}
