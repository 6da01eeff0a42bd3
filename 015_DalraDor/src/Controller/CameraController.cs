/*
 * Drives script camera commands against a shared keyed registry of CsCamera objects, fetched from
 * KeyManager<CameraManager, CsCamera>.Instance when the controller is built. The create, remove,
 * clear, stop, motion and display commands each look a camera up by key and act only when the
 * lookup yields non-null. The bulk terminate and query methods walk every registered camera and
 * choose cameras by their continuation or loop flags. Ending a motion is always TerminateMotion
 * followed by UpdateMotion(0), so the terminated state is applied at once through a zero-length
 * update.
 */
using System;
using System.Collections.Generic;
using DalraDor;
using DalraDor.File;
using DalraDor.Utility;

namespace DalraDor.Controller
{
    public class CameraController : SingletonClass<CameraController>
    {
        private void ClearCamera(CsCamera camera)
        {
            camera.ClearStatus();
        }

        public void Initialize()
        {
        }

        private CsCamera GetCameraFromKey(string key)
        {
            return cameraManager[key];
        }

        /// <summary>
        /// Ends the motion of every camera whose IsIncludeContinuation is false; cameras with
        /// continuation keep running.
        /// </summary>
        public void TerminateOneshotMotion()
        {
            foreach(var camera in cameraManager.Values)
            {
                if(!camera.IsIncludeContinuation)
                {
                    camera.TerminateMotion();
                    camera.UpdateMotion(0);
                }
            }
        }

        /// <summary>
        /// Same pattern, but the filter is IsIncludeLoop, so a camera with continuation but no loop
        /// flag is terminated here.
        /// </summary>
        public void TerminateContinueMotion()
        {
            foreach(var camera in cameraManager.Values)
            {
                if(!camera.IsIncludeLoop)
                {
                    camera.TerminateMotion();
                    camera.UpdateMotion(0);
                }
            }
        }

        /// <summary>
        /// Returns true only when every camera without continuation reports IsTerminateMotion;
        /// cameras with continuation are not checked, and an empty registry returns true.
        /// </summary>
        public bool IsTerminateOneshotMotion()
        {
            foreach(var camera in cameraManager.Values)
            {
                if(!camera.IsIncludeContinuation)
                {
                    if(!camera.IsTerminateMotion) return false;
                }
            }
            return true;
        }

        /// <summary>
        /// True as soon as any registered camera has continuation; false for an empty registry.
        /// </summary>
        public bool IsIncludeContinuationMotion()
        {
            foreach(var camera in cameraManager.Values)
            {
                if(camera.IsIncludeContinuation) return true;
            }
            return false;
        }

        public void InsertDefaultParam(string key, UnityEngine.Vector3 position)
        {
            var camera = cameraManager[key];
			if(camera != null)
			{
            	// The int cast truncates toward zero, so a position of (12.7, -3.4) inserts the
            	// motion row pos 12 -3 ahead of the existing ones.
            	camera.InsertTopMotion(new string[] { "pos", ((int)position.x).ToString(), ((int)position.y).ToString() });
			}
        }

        public void CommandRemoveAll()
        {
        }

        public void CommandRemove(string key)
        {
            var camera = cameraManager[key];
            if (camera != null)
            {
                // Removal is by camera object, not by key, and the camera is disposed only after
                // it has left the registry.
                if (camera != null) cameraManager.Remove(camera);
                camera.Dispose();
            }
        }

        public void CommandCreate(string key)
        {
            CsCamera camera = null;
            // The second space-separated token picks the camera type: "main 2" yields a
            // CsRenderCamera with a 1920x1080 render texture, while a missing token, a non-integer
            // or any value other than 1 or 2 creates nothing.
            var nodes = key.Split(' ');
            if(nodes.Length < 2) return;
            int val;
            if(int.TryParse(nodes[1], out val))
            {
                switch(val)
                {
                    case 1: camera = new CsCamera(); break;
                    case 2:
                        var renderCamera = new CsRenderCamera();
                        renderCamera.CreateRenderTexture(1920, 1080);
                        camera = renderCamera;
                        break;
                }
                if(camera != null)
                {
                    camera.InitialSetting(key);
                    // The full command string becomes the key. An existing entry is overwritten
                    // here and then disposed.
                    var oldCamera = cameraManager[key];
                    cameraManager[key] = camera;
                    // The identity check keeps a camera from being disposed when that same object
                    // is already stored under the key.
                    if(oldCamera != null && oldCamera != camera) oldCamera.Dispose();
                }
            }
        }

        public void CommandClearAll()
        {
            foreach (var camera in cameraManager.Values) ClearCamera(camera);
        }

        public void CommandClear(string key)
        {
            var camera = cameraManager[key];
            if (camera != null) ClearCamera(camera);
        }

        public void CommandStop(string key)
        {
            var camera = cameraManager[key];
            if (camera != null)
            {
                // Unlike the bulk terminate methods, a stop also calls ClearMotion and then
                // UpdateStatus after the zero-length update.
                camera.TerminateMotion();
                camera.UpdateMotion(0);
                camera.ClearMotion();
                camera.UpdateStatus();
            }
        }

        public void CommandMotion(string key, string motionParam)
        {
            var camera = cameraManager[key];
            if (camera != null)
            {
                camera.SetMotion(motionParam);
            }
        }

        public void CommandDisp(string key, bool isDisplay)
        {
            var camera = cameraManager[key];
            if (camera != null)
            {
                camera.SetStatusDisplay(isDisplay);
            }
        }

        /// <summary>
        /// The array overloads apply the single-key command to each key in array order.
        /// </summary>
        public void CommandClear(string[] keys)
        {
            foreach(var key in keys) CommandClear(key);
        }

        public void CommandStop(string[] keys)
        {
            foreach(var key in keys) CommandStop(key);
        }

        /// <summary>
        /// Registry instance fetched once at construction; every command in this class reads or
        /// writes it.
        /// </summary>
        private CameraManager cameraManager = KeyManager<CameraManager, CsCamera>.Instance;
	}
}
