/*
 * Turns this object each frame to face the main camera when lookAtMainCamera is set; otherwise, or
 * when there is no main camera, the rotation is left alone.
 */
using UnityEngine;

namespace _WeldeRen.Scripts.UI
{
    public class LookAtCamera : MonoBehaviour
    {
        [SerializeField] private bool lookAtMainCamera = false;
        [SerializeField] private float turnSpeed = 10f;

        private void Update()
        {
            var lookAtCamera = lookAtMainCamera ? Camera.main : null;

            if (lookAtCamera == null)
            {
                return;
            }

            var lookRotation = Quaternion.LookRotation(lookAtCamera.transform.position - transform.position);

            transform.rotation = lookRotation;
        }
    }
}
