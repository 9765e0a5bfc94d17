/*
 * Depth-first search by name: each level first asks Transform.Find on its direct children, then
 * recurses into each child in order, returning the first match or null.
 */
using UnityEngine;

public static class TransformDeepChildExtension
{
    public static Transform FindRecursive(this Transform aParent, string aName)
    {
        Transform result = aParent.Find(aName);
        if (result != null)
            return result;
        foreach(Transform child in aParent)
        {
            result = child.FindRecursive(aName);
            if (result != null)
                return result;
        }
        return null;
    }
}
