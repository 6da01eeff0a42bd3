/*
 * Toggles a debug Unity camera that frames the current VRAM area taken from SystemData. Open
 * replaces any existing camera with a new orthographic one, Close destroys it, and Flip switches
 * between the two states; the finalizer also calls Close.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DalraDor.Develop
{
    public class VramView
    {
        public VramView()
        {

        }
        
        ~VramView()
        {
            Close();
        }

        public void Open()
        {
            // Closing first keeps at most one camera object per instance.
            Close();
            var view = SystemData.Instance.CurrentVram;
            if(view != null)
            {
                cameraObject = new GameObject("VramViewCamera");
                vramCamera = cameraObject.AddComponent<Camera>();
                // VramBasePosition is treated as the top-left corner: the camera moves right by
                // half the width and down by half the height. With base (0, 0) and size 1024x512
                // it sits at (512, -256, -10), with orthographicSize 256 and aspect 2, so the VRAM
                // rectangle exactly fills the view.
                var position = new Vector3(SystemData.Instance.VramBasePosition.x, SystemData.Instance.VramBasePosition.y, -10);
                position.x += view.VramSize.x / 2;
                position.y -= view.VramSize.y / 2;
                cameraObject.transform.position = position;
                vramCamera.orthographic = true;
                vramCamera.orthographicSize = view.VramSize.y / 2;
                vramCamera.aspect = (float)view.VramSize.x / (float)view.VramSize.y;
                vramCamera.backgroundColor = Color.black;
                vramCamera.clearFlags = CameraClearFlags.SolidColor;
                vramCamera.nearClipPlane = 1.0f;
                vramCamera.farClipPlane = 1000f;
                // Depth 10 renders after cameras of lower depth, and the full-screen rect draws
                // the view over them.
                vramCamera.depth = 10f;
                vramCamera.rect = new Rect(0f, 0f, 1f, 1f);
            }
        }

        public void Close()
        {
            if(cameraObject != null)
            {
                UnityEngine.Object.Destroy(cameraObject);
                cameraObject = null;
            }
        }

        public void Flip()
        {
            if(cameraObject != null) Close();
            else Open();
        }

        private GameObject cameraObject;
        private Camera vramCamera;
	}
}
