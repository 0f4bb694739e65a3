using UnityEngine;

namespace ZenriRo
{
    public static class TransformUtils
    {
        /// <summary>
        /// Depth-first search of root and everything under it; null when no object has the name.
        /// </summary>
        public static Transform FindTransform(Transform root, string name)
        {
            if (root.name == name)
                return root;
            foreach (Transform child in root)
            {
                Transform found = FindTransform(child, name);
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}
