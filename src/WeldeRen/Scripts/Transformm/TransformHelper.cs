/*
 * Destroys every child GameObject of a transform; Destroy takes effect at the end of the frame, so
 * childCount stays the same during the loop.
 */
using UnityEngine;

namespace WeldeRen.Scripts.Transformm
{
    public class TransformHelper
    {
        public static void ClearAllChildren(Transform transform)
        {
            for (int i = 0; i < transform.childCount; i++)
            {
                Object.Destroy(transform.GetChild(i).gameObject);
            }
        }
    }
}
