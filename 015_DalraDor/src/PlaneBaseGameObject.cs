/*
 * Links a Unity GameObject to a CsPlaneBase so that the plane's status can be read off the object,
 * and names the object and places it in the scene hierarchy. Initialize must run first, because
 * every other member reads the owner plane.
 */
using UnityEngine;

namespace DalraDor
{
    public class PlaneBaseGameObject : MonoBehaviour
    {
        CsPlaneBase OwnerPlane;

        //プレーン変数
        [SerializeField] bool IsDisplay { get { return OwnerPlane.Status.IsDisplay; } }
        /// <summary>
        /// Each of these reads the owner plane's Status afresh on every access, so none keeps its
        /// own copy, and reading one before Initialize throws.
        /// </summary>
        [SerializeField] Vector3 Anchor { get { return OwnerPlane.Status.Anchor; } }
        [SerializeField] Vector3 Position { get { return OwnerPlane.Status.Position; } }
        [SerializeField] Vector3 Scale { get { return OwnerPlane.Status.Scale; } }
        [SerializeField] Vector3 Rotate { get { return OwnerPlane.Status.Rotate; } }
        [SerializeField] Vector3 Shift { get { return OwnerPlane.Status.Shift; } }
        [SerializeField] Color32 Color { get { return OwnerPlane.Status.Color; } }
        [SerializeField] Color Tone { get { return OwnerPlane.Status.Tone; } }

        // Start is called before the first frame update
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }

        public void Initialize(CsPlaneBase plane)
        {
            OwnerPlane = plane;
        }

        /// <summary>エディター用の名前</summary>
        public void SetName()
        {
            name = "PlaneBase : " + OwnerPlane.KeyName;
        }

        /// <summary>エディター用オブジェクトの階層</summary>
        public void SetHierarchy()
        {
            GameObject go = OwnerPlane.ParentLayer.BaseGameObject;
            // Passing false keeps the current local position, rotation and scale, so they become
            // relative to the layer's object.
            gameObject.transform.SetParent(go.transform, false);
        }

        public void Dispose()
        {

        }
    }
}
