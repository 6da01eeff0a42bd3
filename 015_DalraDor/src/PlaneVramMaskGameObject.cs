/*
 * Adds a SpriteMask with a shared white sprite under the plane's PlaneVramGameObject and stretches
 * it to a stored size. The scale equals the size, and the local position is offset by half of it,
 * with y negated to match the downward y of the planes.
 */
using UnityEngine;

namespace DalraDor
{
    public class PlaneVramMaskGameObject : MonoBehaviour
    {
        private UnityEngine.SpriteMask spriteMask;

        private CsPlane OwnerPlane;

        private Vector2Int vramSize;

        // Start is called before the first frame update
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }

        public void Initialize(CsPlane plane)
        {
            OwnerPlane = plane;
            SetHierarchy();
            spriteMask = gameObject.AddComponent<SpriteMask>();

            spriteMask.sprite = DalraDor.Instance.Resource.whiteSprite;
        }

        public void SetName()
        {
            name = "PlaneVramMask : " + OwnerPlane.KeyName;
        }

        public void SetHierarchy()
        {
            // The plane's PlaneVramGameObject must exist before this runs, and the SetSize call
            // here applies whatever size is stored, which is zero until SetSize(size) has been
            // called.
            var parentPlane = OwnerPlane.PlaneVramGameObject.gameObject;
            this.gameObject.transform.SetParent(parentPlane.transform, false);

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
            var size = vramSize;
            // Example: 1280 × 720 gives local position (640, -360) and scale (1280, 720); integer
            // division drops the half for odd sizes.
            Vector3 localPos = new Vector3(size.x / 2, - size.y / 2);
            Vector3 localScale = new Vector3(size.x, size.y);

            this.transform.localPosition = localPos;
            this.transform.localScale = localScale;
        }
    }
}
