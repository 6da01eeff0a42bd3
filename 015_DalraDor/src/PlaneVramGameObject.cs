/*
 * Creates the object that places a plane under a CsVram's game object and groups its renderers for
 * sorting. Initialize parents it under the plane's linkVram, or under VramManager's default when
 * that is null, then adds a SortingGroup that EnableSortingOrder switches on and off.
 */
using UnityEngine;

namespace DalraDor
{
    public class PlaneVramGameObject : MonoBehaviour
    {
        private UnityEngine.Rendering.SortingGroup sortingGroup;

        private CsPlane OwnerPlane;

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
            // A null plane gives a null linkVram, so the default is looked up with a null owner;
            // SetName labels that case as a color plane.
            var vram = plane?.linkVram;
            SetHierarchy(vram);
            sortingGroup = gameObject.AddComponent<UnityEngine.Rendering.SortingGroup>();
        }

        public void SetName()
        {
            if(OwnerPlane != null)
            {
                name = "PlaneVram : " + OwnerPlane.KeyName;
            }
            else
            {
                name = "PlaneVram : (ColorPlane)";
            }
        }

        public void SetHierarchy(CsVram parentVram = null)
        {
            if (parentVram == null)
            {
                parentVram = VramManager.Instance.GetDefault(OwnerPlane);
            }
            var vram = parentVram.VramGameObject;
            this.gameObject.transform.SetParent(vram.transform, false);
        }

        public void Dispose()
        {

        }

        public void EnableSortingOrder(bool enable)
        {
            // Before Initialize has added the group, the call does nothing.
            if(sortingGroup != null)
            {
                sortingGroup.enabled = enable;
            }
        }
    }
}
