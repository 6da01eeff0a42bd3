/*
 * Creates a new GameObject under a parent's transform. The generic form calls the plain form and
 * then adds a component of type T, returning that component rather than the object.
 */
using UnityEngine;

namespace DalraDor
{
    public static class GameObjectExtension
    {
        public static GameObject CreateChild(this GameObject parentGameObject, string name = null)
        {
            var childGameObject = new GameObject();
            childGameObject.transform.parent = parentGameObject.transform;
            // A null or empty name keeps Unity's default name for a new GameObject.
            if (!string.IsNullOrEmpty(name))
            {
                childGameObject.name = name;
            }

            return childGameObject;
        }

        public static T CreateChild<T>(this GameObject parentGameObject, string name = null) where T : MonoBehaviour
        {
            var childGameObject = CreateChild(parentGameObject, name);
            return childGameObject.AddComponent<T>();
        }
    }
}
