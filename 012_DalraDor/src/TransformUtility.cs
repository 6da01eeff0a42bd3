/*
 * Repositions transforms within their parent's space.
 */
using DalraDor;
using UnityEngine;

public class TransformUtility
{
    public static void ChangeParentAndKeepLocalPosition(Transform childTransform, Transform parentTransform)
    {
        var pos = childTransform.localPosition;
        // Setting parent keeps the world position, so the saved local position is written back
        // afterwards.
        childTransform.parent = parentTransform;
        childTransform.localPosition = pos;
    }

    public static void ChangeLocalPositionWithChildren(Transform baseTransform, Vector3 localPosition)
    {
        // Example: moving from (1,0,0) to (3,0,0) gives an offset of (2,0,0), and each direct
        // child's local position drops by (2,0,0). Grandchildren are not touched.
        var offset = localPosition - baseTransform.localPosition;
        baseTransform.localPosition = localPosition;
        int childCount = baseTransform.childCount;
        for (int i = 0; i < childCount; i++)
        {
            var childTransform = baseTransform.GetChild(i);
            childTransform.localPosition -= offset;
        }
    }
}
