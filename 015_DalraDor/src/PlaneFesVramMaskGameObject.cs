/*
 * Draws a stencil-mask mesh every frame over the area of a plane's VRAM, sized by SetSize.
 * Initialize parents the object under the plane's VRAM object and loads the mesh and material;
 * until Initialize runs, Update draws nothing.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace DalraDor
{
    public class PlaneFesVramMaskGameObject : MonoBehaviour
    {
        CsPlane OwnerPlane;
        SpriteMask spriteMask;

        //VRAMサイズ
        Vector2Int vramSize;

        //マスクメッシュ
        Mesh meshMask;
        Material vramMaskMaterial;

        // Start is called before the first frame update
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {
            if (meshMask != null)
            {
                // Graphics.DrawMesh is called every frame, so the mesh follows this transform on
                // layer 0 without needing a renderer component.
                Graphics.DrawMesh(meshMask, transform.localToWorldMatrix, vramMaskMaterial, 0);
            }
        }

        public void Initialize(CsPlane plane)
        {
            OwnerPlane = plane;
            SetHierarchy();

            meshMask = SingletonMonoBehaviour<DalraDor>.Instance.Resource.whiteMesh;
            vramMaskMaterial = Resources.Load("Materials/VramStencilMaskMaterial") as Material;
        }

        /// <summary>エディター用の名前</summary>
        public void SetName()
        {
            name = "PlaneVramMask : " + OwnerPlane.KeyName;
        }

        /// <summary>エディター用オブジェクトの階層</summary>
        public void SetHierarchy()
        {
            GameObject go = OwnerPlane.PlaneVramGameObject.gameObject;
            gameObject.transform.SetParent(go.transform, false);
            // Uses whatever size is stored, which is zero until SetSize(size) is called.
            SetSize();
        }

        public void Dispose()
        {

        }

        public void SetSize(Vector2Int size)
        {
            vramSize = size;
            SetSize();
        }
        public void SetSize()
        {
            var s = vramSize;
            // The halves use integer division and y is negated: 1280x720 gives position (640,-360)
            // and scale (1280,720).
            Vector3 p = new Vector3(s.x / 2, -s.y / 2);
            Vector3 sc = new Vector3(s.x, s.y);
            transform.localPosition = p;
            transform.localScale = sc;
        }
    }
}
