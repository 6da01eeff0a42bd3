/*
 * Runs one emote animation on a scene layer through an EmotePlaneGameObject component attached to
 * the layer's own Unity GameObject. The plane remembers the emote file name, the comma-separated
 * body selection and the last animation table it was given (LPB, DBT or PLV bytes, or CSV text).
 * When the file is reloaded, it can replay that table and put back the animation's elapsed time.
 * SetBank binds the component to the shared EmoteManager and a bank number, and most other members
 * forward to the component after a null check. Loading can be deferred: SetStatusFileName only
 * marks it, and the parameterless Load, also run by GetAttribute, carries it out. Save data holds
 * the file and body names, and OnAfterLoad rebuilds the emote from them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DalraDor.File;
using DalraDor.Emote;

namespace DalraDor
{
    public class CsEmotePlane : CsPlaneBase
    {
        /// <summary>
        /// Created in Initialize and set to null by Dispose, which is why most forwarding methods
        /// check it before use.
        /// </summary>
        public EmotePlaneGameObject EmotePlaneGameObject {get;private set;}
        public string emoteName {get;protected set;} = "";
        public string emoteBodyName {get;protected set;} = "";
        /// <summary>
        /// Stays -1 until SetBank. EmotePlaneManager passes it to EmoteManager to address this
        /// plane's bank.
        /// </summary>
        public int emoteBank {get;protected set;} = -1;
        /// <summary>
        /// The four fields below hold the last table given to PlayLPB, PlayDBT, PlayPLV or PlayCSV.
        /// Load replays them after a reload, and ClearPlane and Dispose set them to null so nothing
        /// is replayed.
        /// </summary>
        private byte[] currentLpb;
        private byte[] currentDbt;
        private byte[] currentPlv;
        private string currentCsv;
        public bool enableAutoTone = true;
        /// <summary>
        /// Set by SetStatusFileName. The parameterless Load does work only while this is true, and
        /// both Load overloads clear it.
        /// </summary>
        private bool preLoad = false;
        private string attachSound;

        /// <summary>
        /// Load() reads Frame before and after the reload and adds the difference to the restored
        /// animation time.
        /// </summary>
        private FpsTimer fpsTimer = new FpsTimer();
        public string attachSoundKey
        {
            get
            {
                return attachSound;
            }
            set
            {
                attachSound = value;
            }
        }
 
        /// <summary>
        /// Key names for this plane's entries in its SaveBuffer, shared by OnSaveData, OnLoadData
        /// and GetSavePackKeys.
        /// </summary>
        const string strEffectName = "effectName";
        const string strBodyName = "bodyName";

        /// <summary>
        /// Marks the layer as an emote plane with layer id -1 and builds the GameObject and
        /// component. No bank is bound yet.
        /// </summary>
        public CsEmotePlane()
        {
            LayerType = LayerType.EmotePlane;
            LayerId = new CsLayerId(this, -1);
            Initialize();
        }

        /// <summary>
        /// The component is disposed first, so that its ClearEffect empties the bank's file while
        /// it still holds the bank. The base GameObject is destroyed next, then the stored names
        /// and tables are dropped.
        /// </summary>
        public override void Dispose()
        {
            if(EmotePlaneGameObject != null)
            {
                EmotePlaneGameObject.Dispose();
                EmotePlaneGameObject = null;
            }
        
            if(BaseGameObject != null)
            {
                UnityEngine.GameObject.Destroy(BaseGameObject);
                BaseGameObject = null;
            }
        
            this.emoteName = null;
            this.currentLpb = null;
            this.currentDbt = null;
            this.currentPlv = null;
            this.currentCsv = null;
            base.Dispose();
        }
    
        /// <summary>
        /// Adds the component to BaseGameObject so that Unity calls its LateUpdate, which draws the
        /// bank. The default tone is white (no tint) and the color mode is Normal.
        /// </summary>
        private void Initialize()
        {
            BaseGameObject = new UnityEngine.GameObject("EmotePlane");
            EmotePlaneGameObject = BaseGameObject.AddComponent<EmotePlaneGameObject>();
        
            newVisualStatus.Tone = UnityEngine.Color.white;
            enableAutoTone = true;
            colorMode = CsGraphic.ColorMode.Normal;
        }
    
        /// <summary>
        /// Passing false to SetParent keeps the local position, so UpdateStatus's localPosition
        /// stays relative to the new parent.
        /// </summary>
        protected override void OnChangeParent(CsLayerBase parentLayer)
        {
            base.OnChangeParent(parentLayer);
            BaseGameObject.transform.SetParent(parentLayer.BaseGameObject.transform, false);
        }

        /// <summary>
        /// Empties the bank's file and forgets every stored name and table, so a later Load has
        /// nothing to replay. Tone, auto-tone, color mode and attached sound go back to their
        /// defaults, and sound id -1 goes to the manager.
        /// </summary>
        public override void ClearPlane()
        {
            base.ClearPlane();
            EmotePlaneGameObject?.ClearEffect();
            this.emoteName = "";
            this.emoteBodyName = "";
            this.currentLpb = null;
            this.currentDbt = null;
            this.currentPlv = null;
            this.currentCsv = null;
            this.preLoad = false;
            newVisualStatus.Tone = UnityEngine.Color.white;
            enableAutoTone = true;
            attachSoundKey = null;
            colorMode = CsGraphic.ColorMode.Normal;
            EmotePlaneGameObject.AttachSoundID(-1);
        }

        /// <summary>
        /// Stores the bank and has the component fetch the shared EmoteManager and initialize this
        /// bank on it.
        /// </summary>
        public void SetBank(int bank)
        {
            emoteBank = bank;
            EmotePlaneGameObject?.Initialize(this, bank);
        }

        /// <summary>
        /// Reads the bank's elapsed animation time, loads the file, re-sends the current body, and
        /// replays the first stored table in the order LPB, DBT, PLV, CSV. passFrame stays 0, so an
        /// elapsed time of 120 is set back to 120. UpdateStatus then pushes color and transform
        /// again, and the component's result is returned.
        /// </summary>
        public bool Load(string name)
        {
            emoteName = name;
            uint passFrame = 0;
            int pass = EmotePlaneGameObject.GetAnmPassTime();
            bool ret = EmotePlaneGameObject.Load(name);
            if(ret)
            {
                // Passing the current body name merges it with itself, which leaves it unchanged.
                // It is re-sent so the freshly loaded file shows the same body.
                SetBody(emoteBodyName);
                if (currentLpb != null)
                {
                    PlayLPB(currentLpb);
                    EmotePlaneGameObject.SetAnmPassTime(pass + (int)passFrame);
                }
                else if (currentDbt != null)
                {
                    PlayDBT(currentDbt);
                    EmotePlaneGameObject.SetAnmPassTime(pass + (int)passFrame);
                }
                else if (currentPlv != null)
                {
                    PlayPLV(currentPlv);
                    EmotePlaneGameObject.SetAnmPassTime(pass + (int)passFrame);
                }
                else if (currentCsv != null)
                {
                    PlayCSV(currentCsv);
                    EmotePlaneGameObject.SetAnmPassTime(pass + (int)passFrame);
                }
            }
            UpdateStatus();
            preLoad = false;
            
            return ret;
        }

        /// <summary>
        /// Carries out the load deferred by SetStatusFileName, and otherwise returns false without
        /// doing anything. The frames spent reloading are added to the restored time: Frame 500
        /// before, 503 after and a pass of 120 give 123.
        /// </summary>
        public bool Load()
        {
            bool ret = false;
            if (preLoad)
            {
                uint preFrame = fpsTimer.Frame;
                int pass = EmotePlaneGameObject.GetAnmPassTime();
                ret = EmotePlaneGameObject.Load(emoteName);
                if (ret)
                {
                    preFrame = fpsTimer.Frame - preFrame;
                    if (currentLpb != null)
                    {
                        PlayLPB(currentLpb);
                        EmotePlaneGameObject.SetAnmPassTime(pass + (int)preFrame);
                    }

                    if (currentDbt != null)
                    {
                        PlayDBT(currentDbt);
                        EmotePlaneGameObject.SetAnmPassTime(pass + (int)preFrame);
                    }
                    else if (currentPlv != null)
                    {
                        PlayPLV(currentPlv);
                        EmotePlaneGameObject.SetAnmPassTime(pass + (int)preFrame);
                    }
                    else if (currentCsv != null)
                    {
                        PlayCSV(currentCsv);
                        EmotePlaneGameObject.SetAnmPassTime(pass + (int)preFrame);
                    }
                }
                UpdateStatus();
                preLoad = false;
            }
            return ret;
        }

        /// <summary>
        /// Resets the bank and clears its file through the component. Unlike ClearPlane, it keeps
        /// the stored tables, tone and preLoad flag.
        /// </summary>
        public override void Reset()
        {
            EmotePlaneGameObject?.Reset();
            emoteName = "";
            emoteBodyName = "";
            colorMode = CsGraphic.ColorMode.Normal;
        }
    
        /// <summary>
        /// Records the file name without loading. Load() or GetAttribute loads it later.
        /// </summary>
        public void SetStatusFileName(string fileName)
        {
            emoteName = fileName;
            preLoad = true;
        }
    
        public void Play()
        {
            EmotePlaneGameObject.Play();
        }
    
        public override bool SetMotion(string[] param)
        {
            bool ret = MotionPlayer.SetPlaneMotion(VisualStatusSet, param);
            return ret;
        }
    
        /// <summary>
        /// The component is placed only in depth: x and y stay 0, and z is the negated anchor z.
        /// The rest of the placement goes to the manager through UpdateTransform.
        /// </summary>
        public override void UpdateStatus()
        {
            var st = Status as global::DalraDor.Status.PlaneVisualStatus;
        
            var rt = EmotePlaneGameObject.transform;

            var offset = (UnityEngine.Vector3)SystemData.Instance.ResolutionOffset;
            var camera = UnityEngine.Camera.main;
            UnityEngine.Vector3 pos = UnityEngine.Vector3.zero;
            pos.z = -st.Anchor.z;
            rt.localPosition = pos;

            UnityEngine.Color32 col;
            VisualStatusSet.GetUpdateColor(out col);
            UnityEngine.Color tone;
            VisualStatusSet.GetUpdateTone(out tone);

            UnityEngine.Color setOwnCol = new UnityEngine.Color();

            // Each color byte is scaled by the tone channel into 0..1. For example, col.r 255 with
            // tone.r 0.5 gives 0.5. Alpha ignores the tone, so col.a 128 gives about 0.502.
            setOwnCol.r = ((float)col.r * tone.r / 255);
            setOwnCol.g = ((float)col.g * tone.g / 255);
            setOwnCol.b = ((float)col.b * tone.b / 255);
            setOwnCol.a = ((float)col.a / 255);

            EmotePlaneGameObject?.SetColor(setOwnCol);
            EmotePlaneGameObject?.UpdateTransform(st);

            base.UpdateStatus();
        }
        
        public override void SetBlendMode(BlendMode mode)
        {
            base.SetBlendMode(mode);
        }

        /// <summary>
        /// Shows or hides the emote by activating or deactivating the component's GameObject, after
        /// the base class records the hide.
        /// </summary>
        public override void TemporaryHide(bool hide)
        {
            base.TemporaryHide(hide);
            
           var st = Status;
           if (EmotePlaneGameObject != null)
           {
               if (!hide)
               {
                  EmotePlaneGameObject.gameObject.SetActive(true);
               }
               else
               {
                  EmotePlaneGameObject.gameObject.SetActive(false);
               }
           }
        }

        public void AttachSoundID(int id)
        {
            if (EmotePlaneGameObject != null)
            {
                EmotePlaneGameObject.AttachSoundID(id);
            }
        }

        /// <summary>
        /// The table is stored even when the component is missing, so a later Load can replay it.
        /// PlayDBT, PlayPLV and PlayCSV follow the same pattern.
        /// </summary>
        public void PlayLPB(byte[] lpb)
        {
            if (EmotePlaneGameObject != null)
            {
                EmotePlaneGameObject.PlayLPB(lpb);
            }
            this.currentLpb = lpb;
        }

        public void PlayDBT(byte[] plv)
        {
            if (EmotePlaneGameObject != null)
            {
                EmotePlaneGameObject.PlayDBT(plv);
            }
            this.currentDbt = plv;
        }

        public void PlayPLV(byte[] plv)
        {
            if (EmotePlaneGameObject != null)
            {
                EmotePlaneGameObject.PlayPLV(plv);
            }
            this.currentPlv = plv;
        }

        public void PlayCSV(string csv)
        {
            if (EmotePlaneGameObject != null)
            {
                EmotePlaneGameObject.PlayCSV(csv);
            }
            this.currentCsv = csv;
        }

        public void SetAnmPassTime(int frame)
        {
            EmotePlaneGameObject.SetAnmPassTime(frame);
        }

        public void StopVoice()
        {
            if (EmotePlaneGameObject != null)
            {
                EmotePlaneGameObject.StopVoice();
            }
        }

        /// <summary>
        /// Runs any deferred load first, so that the attribute comes from the file named by
        /// SetStatusFileName. Returns Vector3.zero when there is no component.
        /// </summary>
        public UnityEngine.Vector3 GetAttribute(int no)
        {
            if (EmotePlaneGameObject != null)
            {
                Load();
                return EmotePlaneGameObject.GetAttribute(no);
            }
            return UnityEngine.Vector3.zero;
        }

        /// <summary>
        /// Returns 0 without asking the manager while the plane is hidden or fully transparent.
        /// Otherwise it returns the manager's fade value, or 0 when the manager reports none.
        /// </summary>
        public int IsFade()
        {
            if (Status.IsDisplay == false || Status.Color.a == 0)
                return 0;

            if (EmotePlaneGameObject != null)
                return EmotePlaneGameObject.IsFade();
            else
                return 0;
        }

        /// <summary>
        /// Merges a comma-separated body list into the stored one, position by position. "@" keeps
        /// the old entry, or becomes "1" where there is none. Old entries past the new list's end
        /// are kept. Old "2,3,1" with new "@,5" gives "2,5,1", and old "2" with new "@,@" gives
        /// "2,1". An empty new name splits to one empty entry, so old "2,3" becomes ",3".
        /// </summary>
        public void SetBody(string name)
        {
            if (name == null) name = "";
            if (emoteBodyName == null) emoteBodyName = "";

            string[] newBody_split = name.Split(',');
            string[] oldBody_split = emoteBodyName.Split(',');
            emoteBodyName = "";
            for (int i = 0; i < newBody_split.Length || i < oldBody_split.Length; i++)
            {
                if (i > 0)
                    emoteBodyName += ",";

                if (i < newBody_split.Length && i < oldBody_split.Length)
                {
                    if (newBody_split[i] == "@")
                    {
                        emoteBodyName += oldBody_split[i];
                    }
                    else
                    {
                        emoteBodyName += newBody_split[i];
                    }
                }
                else if (i < newBody_split.Length)
                {
                    if (newBody_split[i] == "@")
                    {
                        emoteBodyName += "1";
                    }
                    else
                    {
                        emoteBodyName += newBody_split[i];
                    }
                }
                else
                {
                    emoteBodyName += oldBody_split[i];
                }
            }
            // The component receives the raw name, not the merged string, along with whether the
            // plane is displayed.
            if (EmotePlaneGameObject != null)
            {
                EmotePlaneGameObject.SetBody(name, Status.IsDisplay);
            }
        }

        public void EnableEffect(bool enable)
        {
            if (EmotePlaneGameObject != null)
            {
                EmotePlaneGameObject.EnableEffect(enable);
            }
        }

        public void SetFrameSpeed(float speed)
        {
            if (EmotePlaneGameObject != null)
            {
                EmotePlaneGameObject.SetFrameSpeed(speed);
            }
        }

        public void SetFrameSpeed(string part, float speed)
        {
            if (EmotePlaneGameObject != null)
            {
                EmotePlaneGameObject.SetFrameSpeed(part, speed);
            }
        }

        public void SetPrmSpeed(float speed)
        {
            if (EmotePlaneGameObject != null)
            {
                EmotePlaneGameObject.SetPrmSpeed(speed);
            }
        }

        public void SetPrmSpeed(string part, float speed)
        {
            if (EmotePlaneGameObject != null)
            {
                EmotePlaneGameObject.SetPrmSpeed(part, speed);
            }
        }

        public void ResetPrmSpeed()
        {
            if (EmotePlaneGameObject != null)
            {
                EmotePlaneGameObject.ResetPrmSpeed();
            }
        }

        public void ClearInertia()
        {
            if (EmotePlaneGameObject != null)
            {
                EmotePlaneGameObject.ClearInertia();
            }
        }

        public void PauseInertia(string part)
        {
            if (EmotePlaneGameObject != null)
            {
                EmotePlaneGameObject.PauseInertia(part);
            }
        }

        public void EnableBlink(bool enable)
        {
            if (EmotePlaneGameObject != null)
            {
                EmotePlaneGameObject.EnableBlink(enable);
            }
        }

        public void EnableLip(bool enable)
        {
            if (EmotePlaneGameObject != null)
            {
                EmotePlaneGameObject.EnableLip(enable);
            }
        }

        public bool IsEffecting()
        {
            return EmotePlaneGameObject != null && EmotePlaneGameObject.IsEffecting();
        }

        public void Splay(string tag)
        {
            if (EmotePlaneGameObject != null)
            {
                EmotePlaneGameObject.Splay(tag);
            }
        }

        public void PlayMotion(string mot)
        {
            if (EmotePlaneGameObject != null)
            {
                EmotePlaneGameObject.PlayMotion(mot);
            }
        }

        /// <summary>
        /// colorMode changes only when a component exists, so the saved mode matches the one sent
        /// to the bank.
        /// </summary>
        public void SetColorMote(EmoteManager.COLORMODE mode)
        {
            if (EmotePlaneGameObject != null)
            {
                EmotePlaneGameObject.SetColorMode(mode);
                colorMode = EmoteColorToColor(mode);
            }
        }

        public override void OnSaveData(SaveBuffer saveBuffer)
        {
            var st = Status;
            base.OnSaveData(saveBuffer);

            saveBuffer.SetString(strEffectName, emoteName);
            saveBuffer.SetString(strBodyName, emoteBodyName);
        }
                  
        /// <summary>
        /// Only restores the names here. OnAfterLoad does the reloading once all layer data is in.
        /// </summary>
        public override bool OnLoadData(SaveBuffer saveBuffer)
        {
            var ret = base.OnLoadData(saveBuffer);
            emoteName = saveBuffer.GetString(strEffectName);
            emoteBodyName = saveBuffer.GetString(strBodyName);
            return ret;
        }

        public override void OnDebugData(SaveBuffer saveBuffer, SaveDebugText text)
        {
            base.OnDebugData(saveBuffer, text);
        }
        
        public override List<string> GetSavePackKeys()
        {
            var list = base.GetSavePackKeys();
            list.AddRange(new string[] { strEffectName });
            return list;
        }

        /// <summary>
        /// Stops the bank's voice, then rebuilds from the restored names: with a file name it
        /// loads, applies the color mode, plays and sets the saved body. With no file name it
        /// clears the plane. Either way it refreshes color and transform.
        /// </summary>
        public override bool OnAfterLoad()
        {
            var ret = base.OnAfterLoad();
            string efe = emoteName;
            string body = emoteBodyName;

            StopVoice();

                if (!string.IsNullOrEmpty(efe))
                {
                    Load(efe);
                    SetColorMote(ColorToEmoteColor(colorMode));
                    Play();
                    SetBody(body);
                }
                else
                {
                    ClearPlane();
                }
                UpdateStatus();
            return ret;
        }

        public Dictionary<string, float> GetCurrentVariables()
        {
            if (EmotePlaneGameObject != null)
            {
                return EmotePlaneGameObject.GetCurrentVariables();
            }
            return null;
        }

		/// <summary>
		/// Maps the layer color mode to the emote color mode. Any unlisted mode becomes COLOR_NORM.
		/// EmoteColorToColor below is the inverse, with Normal as its fallback.
		/// </summary>
		EmoteManager.COLORMODE ColorToEmoteColor(CsGraphic.ColorMode mode)
		{
			switch(mode)
			{
				case CsGraphic.ColorMode.Normal:
					return EmoteManager.COLORMODE.COLOR_NORM;
				case CsGraphic.ColorMode.Mono:
					return EmoteManager.COLORMODE.COLOR_MONO;
				case CsGraphic.ColorMode.NP:
					return EmoteManager.COLORMODE.COLOR_NP;
				case CsGraphic.ColorMode.Sepia:
					return EmoteManager.COLORMODE.COLOR_SEPIA;
				default:
					return EmoteManager.COLORMODE.COLOR_NORM;
			}
		}

		CsGraphic.ColorMode EmoteColorToColor(EmoteManager.COLORMODE mode)
		{
			switch(mode)
			{
				case EmoteManager.COLORMODE.COLOR_NORM:
					return CsGraphic.ColorMode.Normal;
				case EmoteManager.COLORMODE.COLOR_MONO:
					return CsGraphic.ColorMode.Mono;
				case EmoteManager.COLORMODE.COLOR_NP:
					return CsGraphic.ColorMode.NP;
				case EmoteManager.COLORMODE.COLOR_SEPIA:
					return CsGraphic.ColorMode.Sepia;
				default:
					return CsGraphic.ColorMode.Normal;
			}
		}
    }
}
