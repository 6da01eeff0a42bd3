/*
 * Routes effect-plane commands to CsEplPlane instances kept in a shared key-to-plane manager, and
 * picks between CsEfkPlane and CsEfkPlane3D from a file path when loading. GetEffectType and
 * GetEffectName split a path into a plane type and a bare file name. CommandLoad and
 * CommandPreLoad then build or reuse the matching plane, move it to culling layer 26 plus the
 * requested layer, and store it under the key. Other single-key commands forward to a plane setter
 * when the lookup yields a plane, and array overloads repeat them per key.
 */
using DalraDor;
using UnityEngine;
using System.IO;

namespace DalraDor.Controller
{
    public class EplPlaneController : SingletonClass<EplPlaneController> {
        /// <summary>
        /// Shared map from key to effect plane; the loading commands store CsEfkPlane and
        /// CsEfkPlane3D instances in it.
        /// </summary>
        private EplPlaneManager planeManager = KeyManager<EplPlaneManager, CsEplPlane>.Instance;
        /// <summary>
        /// Fallback type used by GetEffectType when the path's directory is not efk;
        /// SetDefaultEffectType only ever stores EfkPlane here.
        /// </summary>
        private LayerType defaultEffect = LayerType.EfkPlane;

		public void Initialize()
		{
		}

		public CsEplPlane GetPlaneFromKey(string key)
		{
			return planeManager[key];
		}

        private void ClearPlane(CsEplPlane plane)
        {
            if (plane != null) {
                plane.ClearPlane();
            }
        }

        /// <summary>
        /// Acts on planes that have motions queued and no continuation motion; continuation planes
        /// keep running. UpdateMotion(0) around TerminateMotion settles current values and then
        /// applies the terminated state before the list is cleared and status refreshed.
        /// </summary>
        public void TerminateOneshotMotion()
        {
            foreach( var plane in planeManager.Values){
                if (!plane.IsIncludeContinuation && plane.GetMotionList().Count > 0) {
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
        /// terminated; returns true when every plane passes or none are registered.
        /// </summary>
        public bool IsTerminateOneshotMotion()
        {
            foreach (var plane in planeManager.Values) {
                if (!plane.IsIncludeContinuation && !plane.IsTerminateMotion) {
                    return false;
                }
            }
            return true;
        }

        public bool IsIncludeContinuationMotion()
        {
            foreach (var plane in planeManager.Values) {
                if (plane.IsIncludeContinuation) {
                    return true;
                }
            }
            return false;
        }

        public void TemporaryHideAll(bool hide)
        {
            foreach (var plane in planeManager.Values) {
                plane.TemporaryHide(hide);
            }
        }

        /// <summary>
        /// Puts base (anchor x and y), pri (anchor z) and pos (position x and y) entries at the top
        /// of the list, with each component truncated to int, so 4.9 gives "4" and -4.9 gives "-4".
        /// One array is reused, so each call sees only the values just written.
        /// </summary>
        public void InsertDefaultParam(string key,Vector3 anchor,Vector3 position)
        {
            CsEplPlane plane = planeManager[key];
			if (plane != null) {
				string[] param = new string[]{"base", ((int)anchor.x).ToString(), ((int)anchor.y).ToString()};
				plane.InsertTopMotion(param);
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

        #region 	******** Command Method ********

        /// <summary>
        /// The existing plane's parent layer is captured first, so a replacement plane sits under
        /// the same parent. If the stored plane already has the type the path asks for, its status
        /// is cleared and it is reused. Otherwise a new plane of that type is made and takes its
        /// status and defaults from the old one. Layer 2 maps to culling layer 28. Status is
        /// refreshed and playback started only when Load succeeds, but the plane is stored under
        /// the key either way.
        /// </summary>
        public void CommandLoad(string key,string fileName,bool loop, int layer)
        {
			//プレーンを作成
			CsEplPlane oldPlane = planeManager[key];
			CsLayerBase parentBase = null;
			if (oldPlane != null) {
				parentBase = oldPlane.ParentLayer;
			}

			// For "efk/3d_fire" the type is EfkPlane3D and eff is "3d_fire"; Load receives only
			// that bare name.
			LayerType layerType = GetEffectType(fileName);
			string eff = GetEffectName(fileName);

			switch (layerType)
			{
			case LayerType.EfkPlane:
				CsEfkPlane plane = planeManager[key] as  CsEfkPlane;
				if (plane == null) {
					plane = new CsEfkPlane();
					plane.SetParentLayer(parentBase);
					if (oldPlane != null) {
						plane.CopyStatus(oldPlane);
						plane.VisualStatusSet.CopyDefault(oldPlane.VisualStatusSet);
					}
				} else {
					plane.ClearStatus();

				}
				plane.ChangeLayer( (CullingMask.Layer)(26 + layer));
				if( plane.Load( eff)){
					plane.UpdateStatus();
					plane.Play( loop);
				}

				planeManager[key] = plane;
				break;

			case LayerType.EfkPlane3D:
                CsEfkPlane3D plane3d = planeManager[key] as  CsEfkPlane3D;
                if (plane3d == null) {
                    plane3d = new CsEfkPlane3D();
                    plane3d.SetParentLayer(parentBase);
                    if (oldPlane != null) {
                        plane3d.CopyStatus(oldPlane);
                        plane3d.VisualStatusSet.CopyDefault(oldPlane.VisualStatusSet);
                    }
                } else {
                    plane3d.ClearStatus();

                }
				plane3d.ChangeLayer( (CullingMask.Layer)(26 + layer));
				if( plane3d.Load( eff)){
					plane3d.UpdateStatus();
					plane3d.Play( loop);
				}

				planeManager[key] = plane3d;
                break;
			}
        }

		/// <summary>
		/// Builds or reuses a plane of the type the path selects, sets its culling layer, and
		/// passes it the path and loop flag without loading. Unlike CommandLoad, PreLoad receives
		/// the full fileName, and no parent layer or status is taken from a plane being replaced.
		/// </summary>
		public void CommandPreLoad(string key,string fileName,bool loop, int layer)
        {
			LayerType layerType = GetEffectType(fileName);
			string eff = GetEffectName(fileName);

			switch (layerType)
			{
			case LayerType.EfkPlane:
				//プレーンを作成
				CsEfkPlane plane = planeManager[key] as  CsEfkPlane;
				if (plane == null) {
					plane = new CsEfkPlane();
				}

				plane.ChangeLayer( (CullingMask.Layer)(26 + layer));
				plane.PreLoad( fileName, loop);
				
				planeManager[key] = plane;
				break;
				
			case LayerType.EfkPlane3D:
                CsEfkPlane3D plane3d = planeManager[key] as  CsEfkPlane3D;
                if (plane3d == null) {
                    plane3d = new CsEfkPlane3D();
                }

				plane3d.ChangeLayer( (CullingMask.Layer)(26 + layer));
				plane3d.PreLoad( fileName, loop);
				
				planeManager[key] = plane3d;
				break;
			}
        }

        /// <summary>
        /// Works from the global layer list for LayerType.EfkPlane rather than from the manager.
        /// Each listed CsEfkPlane is removed from the manager, and every listed layer is disposed,
        /// including any that are not CsEfkPlane.
        /// </summary>
        public void CommandRemoveAll()
        {
			var effPlList = CsLayerId.GetLayerList(LayerType.EfkPlane);
			foreach( var eff in effPlList){
				var plane = eff as CsEfkPlane;
				if (plane != null) {
                    planeManager.Remove( plane);
				}
				eff.Dispose();
			}
        }

        /// <summary>
        /// The plane is removed from the manager and disposed, whatever its type.
        /// </summary>
        public void CommandRemove(string key)
        {
            CsEplPlane plane = planeManager[key];
            if (plane != null) {
                // The cast selects the Remove overload for CsEfkPlane when it applies, and
                // otherwise the overload for the base type.
                var efk = plane as CsEfkPlane;
                if (efk != null) {
                    planeManager.Remove( efk );
                } else {
                    planeManager.Remove( plane );
                }
                plane.Dispose();
            }
        }

		/// <summary>
		/// Replaces any plane under the key with a plain CsEplPlane that has a fresh layer id.
		/// Status and default status are copied from the old plane before it is disposed; no bank
		/// is set.
		/// </summary>
		public void CommandCreateEmpty(string key )
		{
			//古い画像プレーンのデータを保持しておく
			CsEplPlane oldPlane = null;
			if( planeManager.ContainsKey( key))
			{
				oldPlane = planeManager[key];
			}

			//新規にプレーンを作成
			CsEplPlane newPlane = null;
			newPlane = new CsEplPlane();
			newPlane.MakeLayerId();
			planeManager[key] = newPlane;

			//古い画像プレーンが存在していれば、ステータスなどもコピーしておく
			if( oldPlane != null)
			{
				newPlane.CopyStatus(oldPlane);
                newPlane.VisualStatusSet.CopyDefault(oldPlane.VisualStatusSet);
				oldPlane.Dispose();
			}
		}

        public void CommandClearAll()
        {
            foreach (var plane in planeManager.Values) {
                ClearPlane(plane);
            }
        }

        public void CommandClear(string key)
        {
            CsEplPlane plane = planeManager[key];
            ClearPlane(plane);
        }

        public void CommandBase(string key, Vector3 position)
        {
            CsEplPlane plane = planeManager[key];
            if (plane != null) {
                plane.SetStatusAnchor(position);
            }
        }
        public void CommandBase(string key, VectorMask position)
        {
            CsEplPlane plane = planeManager[key];
            if (plane != null) {
                plane.SetStatusAnchor(position);
            }
        }

        public void CommandPosition(string key, Vector3 position)
        {
            CsEplPlane plane = planeManager[key];
            if (plane != null) {
                plane.SetStatusPosition(position);
            }
        }
        public void CommandPosition(string key, VectorMask position)
        {
            CsEplPlane plane = planeManager[key];
            if (plane != null) {
                plane.SetStatusPosition(position);
            }
        }
        public void CommandScale(string key, Vector3 scale)
        {
            CsEplPlane plane = planeManager[key];
            if (plane != null) {
                plane.SetStatusScale(scale);
            }
        }
        public void CommandScale(string key, VectorMask scale)
        {
            CsEplPlane plane = planeManager[key];
            if (plane != null) {
                plane.SetStatusScale(scale);
            }
        }
        
        /// <summary>
        /// Only alpha changes: Mathf.Lerp clamps the ratio to 0..1 and the byte cast truncates, so
        /// 0.25 becomes 63.
        /// </summary>
        public void CommandBlend(string key, float blendRatio)
        {
            CsEplPlane plane = planeManager[key];
            if (plane != null) {
                Color32 temp = plane.Status.Color;
                temp.a = (byte)Mathf.Lerp(0, 255, blendRatio);
                plane.SetStatusColor(temp);
            }
        }

        public void CommandDisp(string key, bool isDisplay)
        {
            CsEplPlane plane = planeManager[key];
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
            CsEplPlane plane = planeManager[key];
            if (plane != null) {
                plane.SetStatusShift(offsetPosition);
            }
        }

        public void CommandShift(string key, VectorMask offsetPosition)
        {
            CsEplPlane plane = planeManager[key];
            if (plane != null) {
                plane.SetStatusShift(offsetPosition);
            }
        }

        public void CommandMotion(string key, string motionParam)
        {
            CsEplPlane plane = planeManager[key];
            if (plane != null) {
				plane.SetMotion( motionParam);
            }
        }

		/// <summary>
		/// Terminates the motion, applies the end state at zero elapsed time and clears the motion
		/// list; status is not refreshed in this call.
		/// </summary>
		public void CommandStop(string key)
		{
			CsEplPlane plane = planeManager[key];
			if( plane != null){
				plane.TerminateMotion();	//アニメだとステータスの値を直接上書きするやつがあるので、値を確定させる
				plane.UpdateMotion( 0.0f);
				plane.ClearMotion();
			}
		}

        public void CommandSpeed(string key, float speed)
        {
			CsEplPlane plane = planeManager[key];
			if( plane != null){
				plane.SetEffectSpeed(speed);
			}
        }

		public void CommandPriority(string key)
		{
			//使っていないから、なにもしない
		}

		public void CommandRotate(string key, Vector3 value)
		{
			CsEplPlane plane = planeManager[key];
			if (plane != null) {
                plane.SetStatusRotate(value);
			}
		}

		public void CommandRotate(string key, VectorMask value)
		{
			CsEplPlane plane = planeManager[key];
			if (plane != null) {
                plane.SetStatusRotate(value);
			}
		}

		public void CommandColor(string key)
		{
			//使っていないから、なにもしない
		}

		public void CommandBlendMode(string key, CsPlaneBase.BlendMode mode)
		{
			CsEplPlane plane = planeManager[key];
			if (plane != null) {
				plane.SetBlendMode(mode);
			}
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

		public void CommandSpeed(string[] keys, float speed)
		{
			foreach( var item in keys){
				CommandSpeed(item, speed);
			}
		}

		public void CommandBlendMode(string[] keys, CsPlaneBase.BlendMode mode)
		{
			foreach( var item in keys){
				CommandBlendMode(item, mode);
			}
		}

		#endregion

		/// <summary>
		/// Both branches store EfkPlane, so the default stays EfkPlane whatever type is passed.
		/// </summary>
		public void SetDefaultEffectType(LayerType layerType)
		{
			if (layerType == LayerType.EfkPlane) {
				defaultEffect = layerType;
			} else {
				defaultEffect = LayerType.EfkPlane;
			}
		}

		/// <summary>
		/// The directory part of the path decides the family: a directory of exactly efk selects
		/// EfkPlane, and anything else keeps defaultEffect. Within EfkPlane, a file name starting
		/// with 3d_ (ordinal, case-sensitive) switches to EfkPlane3D. So "efk/3d_smoke" gives
		/// EfkPlane3D and "fx/smoke" gives EfkPlane. A nested path such as "a/efk/x" has directory
		/// "a/efk", which does not match efk.
		/// </summary>
		LayerType GetEffectType(string eff)
		{
			LayerType layerType = defaultEffect;
			string ext = Path.GetDirectoryName( eff);
			if( !string.IsNullOrEmpty( ext)){
				if (ext == "efk") {
					layerType = LayerType.EfkPlane;
				}
			}

			if (layerType == LayerType.EfkPlane) {
				if (Path.GetFileName(eff).StartsWith("3d_",System.StringComparison.Ordinal)) {
					layerType = LayerType.EfkPlane3D;
				} else {
					layerType = LayerType.EfkPlane;
				}
			}
			return layerType;
		}

		/// <summary>
		/// Strips the directory, so "efk/3d_smoke" gives "3d_smoke".
		/// </summary>
		string GetEffectName(string eff)
		{
			return Path.GetFileName( eff);
		}

    }


}
