/*
 * Casts a ray from the camera through the current mouse position, read through the Input System.
 * The ray is tested against layerMask up to distanceRaycast, and the methods return the hit point
 * or the hit transform.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace WeldeRen.Scripts.Raycast
{
    public class CustomRaycast : MonoBehaviour
    {
        [SerializeField] private Camera raycastCamera;
        [SerializeField] private LayerMask layerMask;
        [Header("Camera Raycast")]
        [SerializeField] private float distanceRaycast = 999f;

        private void Start()
        {
            // Without an assigned camera, Camera.main is taken once at Start.
            if (raycastCamera == null)
            {
                raycastCamera = Camera.main;
            }
        }

        public Vector3 GetMouseWorldPosition(bool defaultNegative)
        {
            Ray ray = raycastCamera.ScreenPointToRay(Mouse.current.position.ReadValue());

            if (Physics.Raycast(ray, out RaycastHit raycastHit, distanceRaycast, layerMask))
            {
                return raycastHit.point;
            }

            // On a miss this returns (-1,-1,-1) or zero. With zero, a miss cannot be told apart
            // from a hit at the world origin.
            return defaultNegative ? new Vector3(-1, -1, -1) : Vector3.zero;
        }
        
        public Transform GetCurrentHitTransform()
        {
            Ray ray = raycastCamera.ScreenPointToRay(Mouse.current.position.ReadValue());
            return Physics.Raycast(ray, out RaycastHit raycastHit, distanceRaycast, layerMask) ? raycastHit.transform : null;
        }
    }
}
