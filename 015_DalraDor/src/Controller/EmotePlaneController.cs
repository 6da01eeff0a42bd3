/*
 * Routes emote-plane commands to CsEmotePlane instances held in a shared key-to-plane manager
 * obtained from KeyManager. Most single-key commands look the plane up by key, do nothing when the
 * lookup gives null, and otherwise forward to one setter on the plane. Array overloads repeat the
 * single-key form for each key in order. Creation and loading replace or add entries in the
 * manager, and a plane being replaced has its status copied before it is disposed. Whole-set
 * methods walk every registered plane to end motions, hide planes or ask whether motions remain,
 * while IsEffecting reads the global layer list instead of the manager.
 */
using DalraDor;
using DalraDor.Status;
using UnityEngine;
using DalraDor.Emote;

namespace DalraDor.Controller
{
    /// <summary>
    /// Beyond the manager reference the controller holds no state of its own, so every command acts
    /// on the planes held in that shared manager.
    /// </summary>
    public class EmotePlaneController : SingletonClass<EmotePlaneController> {
        /// <summary>
        /// Taken from the manager's singleton when the controller is constructed; every command
        /// reads and writes planes through this one map, using the same string keys the Command
        /// methods receive.
        /// </summary>
        private EmotePlaneManager planeManager = KeyManager<EmotePlaneManager,CsEmotePlane>.Instance;

		public void Initialize()
		{
		}

		public CsEmotePlane GetPlaneFromKey(string key)
		{
			return planeManager[key];
		}

        void ClearPlane(CsEmotePlane plane)
        {
            if (plane != null)
            {
                plane.ClearPlane();
            }
        }
        /// <summary>
        /// Ends one-shot motions on each plane that still has motions queued. It then steps the
        /// motion at zero elapsed time and refreshes status, so the end state is written to the
        /// plane within this call.
        /// </summary>
        public void TerminateOneshotMotion()
        {
            foreach( var plane in planeManager.Values){
                if ( plane.GetMotionList().Count > 0) {
                    plane.TerminateOneshotMotion();
                    plane.UpdateMotion(0);
                    plane.UpdateStatus();
                }
            }
        }

        /// <summary>
        /// Acts only on planes that have no looping motion and still have motions queued; looping
        /// planes keep running. UpdateMotion(0) runs both before and after TerminateMotion, so
        /// current values are settled and then the terminated state is applied before the list is
        /// cleared and status refreshed.
        /// </summary>
        public void TerminateContinueMotion()
        {
            foreach (var plane in planeManager.Values) {
                if (!plane.IsIncludeLoop && plane.GetMotionList().Count > 0) {
                    plane.UpdateMotion(0);
                    plane.TerminateMotion();
                    plane.UpdateMotion(0);
                    plane.ClearMotion();
                    plane.UpdateStatus();
                }
            }
        }

        /// <summary>
        /// Returns false at the first plane that neither includes a continuation motion nor has
        /// terminated its motion; with no planes registered it returns true.
        /// </summary>
        public bool IsTerminateOneshotMotion()
        {
            foreach (var plane in planeManager.Values) {
                if ( !plane.IsIncludeContinuation && !plane.IsTerminateMotion){
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// True if any registered plane includes a continuation motion; false for an empty manager.
        /// </summary>
        public bool IsIncludeContinuationMotion()
        {
            foreach (var plane in planeManager.Values) {
                if (plane.IsIncludeContinuation) {
                    return true;
                }
            }
            return false;
        }

        public void InvalidateAll()
        {
        }

        /// <summary>
        /// The same hide flag goes to every registered plane.
        /// </summary>
        public void TemporaryHideAll(bool hide)
        {
            foreach (var plane in planeManager.Values) {
                plane.TemporaryHide(hide);
            }
        }

        /// <summary>
        /// Puts three motion entries at the top of the keyed plane's list: base with the anchor's x
        /// and y, pri with the anchor's z and an empty value, and pos with the position's x and y.
        /// Components are cast to int, which truncates toward zero, so an anchor of (12.7, -3.9, 5)
        /// gives "12", "-3" and "5".
        /// </summary>
        public void InsertDefaultParam(string key,Vector3 anchor,Vector3 position)
        {
            CsEmotePlane plane = planeManager[key];
			if (plane != null) {
				string[] param = new string[]{"base", ((int)anchor.x).ToString(), ((int)anchor.y).ToString()};
				plane.InsertTopMotion(param);
				// One array is reused for all three entries, so each call sees only the values
				// written just before it.
				param[0] = "pri";
				param[1] = ((int)anchor.z).ToString();
				param[2] = "";
				plane.InsertTopMotion(param);
				param[0] = "pos";
				param[1] = ((int)position.x).ToString();
				param[2] = ((int)position.y).ToString();
				plane.InsertTopMotion(param);
			}
         }

		/// <summary>
		/// Derives a bank number from a space-separated key: the second word is parsed as an
		/// integer, and a first word of fmpl adds 100. For example "fmpl 3" gives 103, "abc 3"
		/// gives 3 and "fmpl" alone gives 100. A key without a space gives 0 or 100, and a
		/// non-numeric second word makes int.Parse throw FormatException.
		/// </summary>
		int GetBank(string key)
		{
			string[] words = key.Split(' ');
			int bank = 0;
			if (words.Length >= 2) {
				bank = int.Parse(words[1]);
			}

			if (words[0] == "fmpl") {
				bank += 100;
			}
			return bank;
		}

		/// <summary>
		/// Checks every layer registered under LayerType.EmotePlane rather than the manager's
		/// planes, skipping layers that are not CsEmotePlane. Returns true at the first plane
		/// reporting an effect in progress.
		/// </summary>
		public bool IsEffecting()
		{
			var effPlList = CsLayerId.GetLayerList(LayerType.EmotePlane);
			foreach (var eff in effPlList) {
				var base_plane = eff as CsEmotePlane;
				if (base_plane != null) {
					if (base_plane.IsEffecting()){
						return true;
					}
				}
			}
			return false;
		}

        #region 	******** Command Method ********

        public void CommandRemoveAll()
        {
			// Keys are copied into an array first because CommandRemove removes entries from the
			// manager, so the loop does not enumerate a collection that changes under it.
			var keys = new string[planeManager.Keys.Count];
			planeManager.Keys.CopyTo( keys, 0);

			foreach(var key in keys){
				CommandRemove( key);
			}
        }

        /// <summary>
        /// Removes the plane from the manager by object rather than by key, then disposes it; a key
        /// with no plane does nothing.
        /// </summary>
        public void CommandRemove(string key)
        {
            CsEmotePlane plane = planeManager[key];
            if (plane != null) {
                CsEmotePlane delPlane = plane ;
                if (delPlane != null) {
                    planeManager.Remove(delPlane);
                }
                plane.Dispose();
            }
        }

        /// <summary>
        /// Replaces any plane under the key with a new one that gets a fresh layer id, the given
        /// screen magnification and a bank from GetBank. The new plane is stored before the old one
        /// is touched, and CopyStatus reads the old plane, so it has to run before Dispose.
        /// </summary>
        public void CommandCreate(string key, float screenMag = 1.0f)
        {
			//古い画像プレーンのデータを保持しておく
			CsEmotePlane oldPlane = null;
			// The ContainsKey check guards the lookup, so a missing key leaves oldPlane null.
			if( planeManager.ContainsKey( key))
			{
				oldPlane = planeManager[key];
			}

			//新規にプレーンを作成
            CsEmotePlane newPlane = null;
			newPlane = new CsEmotePlane();
            newPlane.MakeLayerId();
            newPlane.VisualStatusSet.Now.ScreenMag = screenMag;
			int bank = GetBank(key);
			newPlane.SetBank( bank);
            planeManager[key] = newPlane;

			//古い画像プレーンが存在していれば、ステータスなどもコピーしておく
			if( oldPlane != null)
			{
				newPlane.CopyStatus(oldPlane);
				oldPlane.Dispose();
			}
        }
		
		/// <summary>
		/// Same replacement as CommandCreate, except that no screen magnification is set.
		/// </summary>
		public void CommandCreateEmpty(string key )
		{
			//古い画像プレーンのデータを保持しておく
			CsEmotePlane oldPlane = null;
			if( planeManager.ContainsKey( key))
			{
				oldPlane = planeManager[key];
			}
			
			//新規にプレーンを作成
			CsEmotePlane newPlane = null;
			newPlane = new CsEmotePlane();
			newPlane.MakeLayerId();
            int bank = GetBank(key);
            newPlane.SetBank( bank);
			planeManager[key] = newPlane;

			//古い画像プレーンが存在していれば、ステータスなどもコピーしておく
			if( oldPlane != null)
			{
				newPlane.CopyStatus(oldPlane);
				oldPlane.Dispose();
			}
		}

        public void CommandClearAll()
        {
            foreach (var plane in planeManager.Values) {
                ClearPlane(plane);
            }
        }

        /// <summary>
        /// ClearPlane itself skips a null plane, so no check is needed here.
        /// </summary>
        public void CommandClear(string key)
        {
            CsEmotePlane plane = planeManager[key];
            ClearPlane(plane);
        }

        public void CommandBase(string key, Vector3 position)
        {
            CsEmotePlane plane = planeManager[key];
            if (plane != null) {
                plane.SetStatusAnchor(position);
            }
        }
        public void CommandBase(string key, VectorMask position)
        {
            CsEmotePlane plane = planeManager[key];
            if (plane != null) {
                plane.SetStatusAnchor(position);
            }
        }

        public void CommandPosition(string key, Vector3 position)
        {
            CsEmotePlane plane = planeManager[key];
            if (plane != null) {
                plane.SetStatusPosition(position);
            }
        }
        public void CommandPosition(string key, VectorMask position)
        {
            CsEmotePlane plane = planeManager[key];
            if (plane != null) {
                plane.SetStatusPosition(position);
            }
        }
        public void CommandScale(string key, Vector3 scale)
        {
            CsEmotePlane plane = planeManager[key];
            if (plane != null) {
                plane.SetStatusScale(scale);
            }
        }
        public void CommandScale(string key, VectorMask scale)
        {
            CsEmotePlane plane = planeManager[key];
            if (plane != null) {
                plane.SetStatusScale(scale);
            }
        }
        
        /// <summary>
        /// Only the alpha channel changes; red, green and blue come from the current status color.
        /// Mathf.Lerp clamps the ratio to 0..1 and the byte cast truncates, so 0.5 gives 127 and
        /// 1.2 gives 255.
        /// </summary>
        public void CommandBlend(string key, float blendRatio)
        {
            CsEmotePlane plane = planeManager[key];
            if (plane != null) {
                Color32 temp = plane.Status.Color;
                temp.a = (byte)Mathf.Lerp(0, 255, blendRatio);
                plane.SetStatusColor(temp);
            }
        }

        public void CommandDisp(string key, bool isDisplay)
        {
            CsEmotePlane plane = planeManager[key];
            if (plane != null) {
                plane.SetStatusDisplay(isDisplay);
            }
        }

        public void CommandDelay(string key, float second)
        {
            //処理なし
        }

        public void CommandGet(string key, string param)
        {
            //処理なし
        }

        public void CommandClone(string destinationKey, string sourceKey)
        {
			//処理なし
        }

        public void CommandShift(string key, Vector3 offsetPosition)
        {
            CsEmotePlane plane = planeManager[key];
            if (plane != null) {
                plane.SetStatusShift(offsetPosition);
            }
        }

        public void CommandShift(string key, VectorMask offsetPosition)
        {
            CsEmotePlane plane = planeManager[key];
            if (plane != null) {
                plane.SetStatusShift(offsetPosition);
            }
        }

        public void CommandMotion(string key, string motionParam)
        {
            CsEmotePlane plane = planeManager[key];
            if (plane != null) {
				plane.SetMotion( motionParam);
            }
        }

		public void CommandStop(string key)
		{
			CsEmotePlane plane = planeManager[key];
			if( plane != null){
				plane.TerminateMotion();	//アニメだとステータスの値を直接上書きするやつがあるので、値を確定させる
				// Zero elapsed time applies the terminated state without advancing it, before
				// ClearMotion drops the list.
				plane.UpdateMotion( 0.0f);
				plane.ClearMotion();
				plane.UpdateStatus();
			}
		}

		public void CommandStopLip(string key)
		{
			CsEmotePlane plane = planeManager[key];
			if( plane != null){
				// All four players are stopped together, whichever one is running.
				plane.PlayLPB( null);	//今の口パクを止める
				plane.PlayDBT( null);	//今の口パクを止める
				plane.PlayPLV( null);	//今の口パクを止める
				plane.PlayCSV( null);	//今の口パクを止める
			}
		}

		/// <summary>
		/// Returns Vector3.zero when the key has no plane, which callers cannot tell apart from a
		/// real zero attribute.
		/// </summary>
		public Vector3 CommandGetAttribute(string key, int no)
		{
			CsEmotePlane plane = planeManager[key];
			if( plane != null){
				return plane.GetAttribute( no);
			}
			return Vector3.zero;
		}

		/// <summary>
		/// Returns the plane's status object, or null when the key has no plane.
		/// </summary>
		public CommonVisualStatus CommandGetStatus(string key)
		{
			CsEmotePlane plane = planeManager[key];
			if( plane != null){
				return plane.Status;
			}
			return null;
		}
        /// <summary>
        /// Returns 0 when the key has no plane.
        /// </summary>
        public int CommandIsFade(string key)
        {
			CsEmotePlane plane = planeManager[key];
			if( plane != null)
			{
				return plane.IsFade();
			}
			return 0;
        }

		public void CommandSetBody(string key,string name)
		{
			CsEmotePlane plane = planeManager[key];
			if( plane != null){
                plane.SetBody(name);
			}
		}

		public void CommandEnableEffect(string key, bool enable)
		{
			CsEmotePlane plane = planeManager[key];
			if( plane != null){
				plane.EnableEffect( enable);
			}
		}
		
		public void CommandSetFrameSpeed(string key, float speed)
		{
			CsEmotePlane plane = planeManager[key];
			if( plane != null){
				plane.SetFrameSpeed(speed);
			}
		}
		
		/// <summary>
		/// Applies the same speed to each named part in order; an empty parts array changes
		/// nothing.
		/// </summary>
		public void CommandSetFrameSpeed(string key, string[] parts, float speed)
		{
			CsEmotePlane plane = planeManager[key];
			if( plane != null){
				foreach( var pt in parts){
					plane.SetFrameSpeed(pt, speed);
				}
			}
		}

		public void CommandSetPrmSpeed(string key, float speed)
		{
			CsEmotePlane plane = planeManager[key];
			if( plane != null){
				plane.SetPrmSpeed(speed);
			}
		}
		
		public void CommandSetPrmSpeed(string key, string[] parts, float speed)
		{
			CsEmotePlane plane = planeManager[key];
			if( plane != null){
				foreach( var pt in parts){
					plane.SetPrmSpeed(pt, speed);
				}
			}
		}
		
		public void CommandResetPrmSpeed(string key)
		{
			CsEmotePlane plane = planeManager[key];
			if( plane != null){
				plane.ResetPrmSpeed();
			}
		}

		public void CommandClearInertia(string key)
		{
			CsEmotePlane plane = planeManager[key];
			if( plane != null){
				plane.ClearInertia();
			}
		}

		public void CommandPauseInertia(string key, string part)
		{
			CsEmotePlane plane = planeManager[key];
			if( plane != null){
				plane.PauseInertia(part);
			}
		}

        public void CommandEnableBlink(string key, bool enable)
        {
			CsEmotePlane plane = planeManager[key];
			if( plane != null){
                plane.EnableBlink(enable);
			}
        }
		
        public void CommandEnableLip(string key, bool enable)
        {
			CsEmotePlane plane = planeManager[key];
			if( plane != null){
                plane.EnableLip(enable);
			}
        }
		
		public void CommandSplay(string key,string tag)
		{
			CsEmotePlane plane = planeManager[key];
			if( plane != null){
				plane.Splay(tag);
			}
		}

        public void CommandPlayMotion(string key, string mot)
        {
			CsEmotePlane plane = planeManager[key];
			if( plane != null){
                plane.PlayMotion(mot);
			}
        }

		public void CommandPreTone(string key, Color tone)
		{
			CsEmotePlane plane = planeManager[key];
			if( plane != null)
            {
				plane.SetStatusTone(tone);
			}
		}

		/// <summary>
		/// Unknown mode names, including null, fall back to COLOR_NORM; sepia, mono and np are the
		/// only names mapped. The mode is resolved even when the key has no plane.
		/// </summary>
		public void CommandMode(string key, string modename)
		{
			EmoteManager.COLORMODE mode = EmoteManager.COLORMODE.COLOR_NORM;
			switch (modename)
			{
				case "sepia": mode = EmoteManager.COLORMODE.COLOR_SEPIA; break;
				case "mono": mode = EmoteManager.COLORMODE.COLOR_MONO; break;
				case "np": mode = EmoteManager.COLORMODE.COLOR_NP; break;
			}

			CsEmotePlane plane = planeManager[key];
			if (plane != null) {
				plane.SetColorMote(mode);
			}

		}
		
		/// <summary>
		/// Reuses the keyed plane or creates one, loads the file into it, refreshes status and
		/// stores it under the key. A plane made here does not go through the MakeLayerId and
		/// SetBank steps that CommandCreate performs.
		/// </summary>
		public void CommandLoad(string key,string fileName)
        {
			//プレーンを作成
			CsEmotePlane plane = planeManager[key];
			if (plane == null) {
				plane = new CsEmotePlane();
			}
			plane.Load( fileName);
			plane.UpdateStatus();

			planeManager[key] = plane;
        }
		
		/// <summary>
		/// Only records the file name on the plane; nothing is loaded. A new plane is stored under
		/// the key if none existed.
		/// </summary>
		public void CommandPreLoad(string key,string fileName)
        {
			//プレーンを作成
			CsEmotePlane plane = planeManager[key];
			if (plane == null) {
				plane = new CsEmotePlane();
			}
			plane.SetStatusFileName( fileName);
			
			planeManager[key] = plane;
        }

		public void CommandPriority(string key)
		{
			//使っていないから、なにもしない
		}

		public void CommandRotate(string key, Vector3 value)
		{
			CsEmotePlane plane = planeManager[key];
			if (plane != null) {
                plane.SetStatusRotate(value);
			}
		}

		public void CommandRotate(string key, VectorMask value)
		{
			CsEmotePlane plane = planeManager[key];
			if (plane != null) {
                plane.SetStatusRotate(value);
			}
		}

		public void CommandBlendMode(string key, CsPlaneBase.BlendMode mode)
		{
			CsEmotePlane plane = planeManager[key];
			if (plane != null) {
				plane.SetBlendMode(mode);
			}
		}

		public void CommandColor(string key)
		{
			//使っていないから、なにもしない
		}

		public void CommandAfter(string key)
		{
			//使っていないから、なにもしない
		}

		public void CommandSpecialPlane(string key)
		{
			//使っていないから、なにもしない
		}

		public void CommandVideo(string key)
		{
            //使っていないから、なにもしない
		}
		
		public void CommandVcom(string key)
		{
            //使っていないから、なにもしない
		}

		/// <summary>
		/// Array overloads apply the single-key command to each key in order; a null array throws
		/// NullReferenceException.
		/// </summary>
		public void CommandRemove(string[] keys)
		{
			foreach( var item in keys){
				CommandRemove(item);
			}
		}

		public void CommandClear(string[] keys)
		{
			foreach( var item in keys){
				CommandClear(item);
			}
		}

		public void CommandBase(string[] keys, Vector3 position)
		{
			foreach( var item in keys){
				CommandBase(item, position);
			}
		}

		public void CommandPosition(string[] keys, Vector3 position)
		{
			foreach( var item in keys){
				CommandPosition(item, position);
			}
		}		

		public void CommandScale(string[] keys, Vector3 scale)
		{
			foreach( var item in keys){
				CommandScale(item, scale);
			}
		}

		public void CommandBlend(string[] keys, float blendRatio)
		{
			foreach( var item in keys){
				CommandBlend(item, blendRatio);
			}
		}
		
		public void CommandDisp(string[] keys, bool isDisplay)
		{
			foreach( var item in keys){
				CommandDisp(item, isDisplay);
			}
		}

		public void CommandDelay(string[] keys, float second)
		{
			foreach( var item in keys){
				CommandDelay(item, second);
			}
		}		

		public void CommandShift(string[] keys, Vector3 offsetPosition)
		{
			foreach( var item in keys){
				CommandShift(item, offsetPosition);
			}
		}
		
		public void CommandMotion(string[] keys, string motionParam)
		{
			foreach( var item in keys){
				CommandMotion(item, motionParam);
			}
		}
		public void CommandStop(string[] keys)
		{
			foreach( var item in keys){
				CommandStop(item);
			}
		}

        #endregion
    }
}
