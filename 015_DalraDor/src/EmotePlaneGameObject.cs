/*
 * Forwards every request from an emote plane to the shared EmoteManager, tagged with the bank
 * number that Initialize binds. Each LateUpdate it asks the manager to draw at the global frame
 * counter. Load sets the file on the bank and parents the bank's player object under this
 * GameObject. Load, Reset, SetColor, UpdateTransform, ClearEffect, GetCurrentVariables and
 * LateUpdate check for a missing manager, and the other members expect Initialize to have found
 * one.
 */
using System.Collections.Generic;
using System.Runtime;
using UnityEngine;
using DalraDor.Emote;
using DalraDor.File;

namespace DalraDor
{
    public class EmotePlaneGameObject : MonoBehaviour
    {
        private CsEmotePlane OwnerPlane;
        private EmoteManager emoteManager;
        /// <summary>
        /// The bank's player object after Load, or null once ClearEffect runs.
        /// </summary>
        private GameObject emoteObject;
        private int emoteBank;

        private void Start()
        {
        }

        private void Update()
        {
        }

        /// <summary>
        /// Runs after every Update of the frame, so the bank is drawn with that frame's parameters.
        /// The frame number comes from the DalraDor singleton's FpsTimer.
        /// </summary>
        private void LateUpdate()
        {
            if (emoteManager != null)
            {
                var sys = SingletonMonoBehaviour<DalraDor>.Instance;
                emoteManager.Draw(sys.FpsTimer.Frame);
            }
            return;
        }

        /// <summary>
        /// Takes the manager from GlobalData and initializes the given bank on it. If there is no
        /// manager, the component stays unbound and LateUpdate draws nothing.
        /// </summary>
        public void Initialize(CsEmotePlane plane, int bank)
        {
            emoteManager = SingletonClass<GlobalData>.Instance.emoteManager;
            OwnerPlane = plane;
            emoteBank = bank;

            if (emoteManager != null)
            {
                emoteManager.Initialize(bank);
            }
        }

        public void SetName()
        {
            name = "PlaneEmote : " + OwnerPlane.KeyName;
        }

        /// <summary>
        /// Clears the bank's file before dropping the owner and destroying this GameObject.
        /// </summary>
        public void Dispose()
        {
            ClearEffect();

            OwnerPlane = null;
            Destroy(gameObject);
        }

        /// <summary>
        /// Returns true whenever a manager exists, even if GetPlayer gives no player. Passing false
        /// to SetParent keeps the player's local transform under this object.
        /// </summary>
        public bool Load(string name)
        {
            if (emoteManager == null)
            {
                return false;
            }

            emoteManager.SetFile(emoteBank, name);
            emoteObject = emoteManager.GetPlayer(emoteBank);
            if (emoteObject != null)
            {
                this.emoteObject.transform.SetParent(gameObject.transform, false);
            }
            return true;
        }

        /// <summary>
        /// Resets the bank, then sets its file to null. ClearEffect sets it to an empty string
        /// instead.
        /// </summary>
        public void Reset()
        {
            if (emoteManager != null)
            {
                emoteManager.Reset(emoteBank);
                emoteManager.SetFile(emoteBank, null);
            }
        }

        public void SetLPB(string lpbfile)
        {
            FileManager fm = SingletonClass<FileManager>.Instance;
            fm.ReadBytes("SOUND", lpbfile);
        }

        public void Play()
        {
        }

        /// <summary>
        /// The color from CsEmotePlane.UpdateStatus, already multiplied by tone, is applied as the
        /// bank's tone.
        /// </summary>
        public void SetColor(Color col)
        {
            emoteManager?.SetTone(emoteBank, col);
        }

        public void UpdateTransform(global::DalraDor.Status.PlaneVisualStatus status)
        {
            emoteManager?.SetParam(emoteBank, status);
        }

        public void ClearEffect()
        {
            emoteManager?.SetFile(emoteBank, "");
            emoteObject = null;
        }

        public void AttachSoundID(int id)
        {
            emoteManager.AttachSoundID(emoteBank, id);
        }

        /// <summary>
        /// SetAnmTable takes the tables in the order LPB, DBT, PLV, CSV, so each Play method fills
        /// its own slot and passes null for the rest.
        /// </summary>
        public void PlayLPB(byte[] lpb)
        {
            emoteManager.SetAnmTable(emoteBank, lpb, null, null, null);
            emoteManager.PlayLip(emoteBank);
        }

        public void PlayDBT(byte[] plv)
        {
            emoteManager.SetAnmTable(emoteBank, null, plv, null, null);
            emoteManager.PlayLip(emoteBank);
        }

        /// <summary>
        /// A null table stops lip animation, while the other Play methods start it unconditionally.
        /// </summary>
        public void PlayPLV(byte[] plv)
        {
            emoteManager.SetAnmTable(emoteBank, null, null, plv, null);
            if (plv != null)
            {
                emoteManager.PlayLip(emoteBank);
            }
            else
            {
                emoteManager.StopLip(emoteBank);
            }
        }

        public void PlayCSV(string csv)
        {
            emoteManager.SetAnmTable(emoteBank, null, null, null, csv);
            emoteManager.PlayLip(emoteBank);
        }

        public void StopVoice()
        {
            emoteManager.StopVoice(emoteBank);
        }

        public void SetAnmPassTime(int pass)
        {
            emoteManager.SetAnmPassTime(emoteBank, pass);
        }

        public int GetAnmPassTime()
        {
            return emoteManager.GetAnmPassTime(emoteBank);
        }

        public Vector3 GetAttribute(int no)
        {
            return emoteManager.GetAttribute(emoteBank, no);
        }

        /// <summary>
        /// The manager's fade value, or 0 when IsFade reports none.
        /// </summary>
        public int IsFade()
        {
            int fade;
            if (emoteManager.IsFade(emoteBank, out fade))
            {
                return fade;
            }
            return 0;
        }

        public void SetBody(string name, bool eff)
        {
            emoteManager.SetBody(emoteBank, name, eff);
        }

        public void EnableEffect(bool enable)
        {
            emoteManager.EnableEff(emoteBank, enable);
        }

        /// <summary>
        /// Applies the speed to every part of the bank. The overload below applies it to one named
        /// part.
        /// </summary>
        public void SetFrameSpeed(float speed)
        {
            emoteManager.SetFrameSpeedAll(emoteBank, speed);
        }

        public void SetFrameSpeed(string part, float speed)
        {
            emoteManager.SetFrameSpeed(emoteBank, part, speed);
        }

        /// <summary>
        /// Forwards to the manager's scale calls: one speed for all parts, or for one named part in
        /// the overload below.
        /// </summary>
        public void SetPrmSpeed(float speed)
        {
            emoteManager.SetPrmScaleAll(emoteBank, speed);
        }

        public void SetPrmSpeed(string part, float speed)
        {
            emoteManager.SetPrmScale(emoteBank, part, speed);
        }

        public void ResetPrmSpeed()
        {
            emoteManager.ResetPrmScaleAll(emoteBank);
        }

        /// <summary>
        /// Clears every inertia pause on the bank that PauseInertia set.
        /// </summary>
        public void ClearInertia()
        {
            emoteManager.ResetPauseInertia(emoteBank);
        }

        public void PauseInertia(string part)
        {
            emoteManager.PauseInertia(emoteBank, part, true);
        }

        public void EnableBlink(bool enable)
        {
            emoteManager.EnableBlink(emoteBank, enable);
        }

        public void EnableLip(bool enable)
        {
            emoteManager.EnableLip(emoteBank, enable);
        }

        public bool IsEffecting()
        {
            return emoteManager.IsEff(emoteBank);
        }

        public void Splay(string tag)
        {
            emoteManager.PlaySpline(emoteBank, tag);
        }

        public void PlayMotion(string mot)
        {
            emoteManager.PlayMotion(emoteBank, mot);
        }

        public void SetColorMode(EmoteManager.COLORMODE mode)
        {
            emoteManager.SetColorMode(emoteBank, mode);
        }

        public Dictionary<string, float> GetCurrentVariables() {
            if (emoteManager != null)
            {
                return emoteManager.GetCurrentVariables(emoteBank);
            }
            return null;
        }
    }
}
