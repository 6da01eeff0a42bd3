/*
 * A 3D camera layer that places itself under the "camera" layer of the default 3D layer set, which
 * happens during the base constructor. InitialSetting splits a key such as "camera 2" into a name
 * and an index.
 */
using System;
using UnityEngine;
using DalraDor.Status;
using DalraDor.Motion;

namespace DalraDor
{
    /// <summary> カメラ </summary>
    public class CsCamera : CsCameraBase
    {
        /// <summary> コンストラクタ </summary>
        public CsCamera(){
            // Runs after the base constructor has already run Initialize, so the type is not yet
            // Camera during Initialize.
            CameraType  = CameraType.Camera;
        }

        /// <summary> 初期化 </summary>
        protected override void Initialize()
        {
            base.Initialize();

            // カメラは３Ｄ背景にアタッチ
            var layerSetManager = LayerSetManager.Instance;
            var layerSet = layerSetManager.DefaultVisual3DLayerSet;
            if (null != layerSet)
            {
                var layerSet3d = layerSet as Visual3DLayerSet;
                var layer = layerSet3d.GetNamedLayer("camera");
                SetParentLayer(layer);
            }
        }

        /// <summary> 生成情報 </summary>
        public override void InitialSetting(string key)
        {
            // Keys with fewer than two space-separated parts are ignored. A number that fails to
            // parse leaves the index at 0.
            var split = key.Split(' ');
            if( split.Length < 2 ){
                return;
            }

            var name = split[0];
            int.TryParse(split[1], out int index);
            if (name == "camera")
            {
            }
        }
    }
}
