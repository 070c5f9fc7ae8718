/*
 * Drives a Cinemachine orbital camera from mouse input, but only once a file is loaded. Each
 * frame, scrolling changes the lens field of view and holding the left button rotates the camera's
 * Follow target; both are skipped while the pointer is over UI. The shared ParticleCreatorSettings
 * singleton supplies the camera, the speeds and the permission flags that ToggleCameraZoom and
 * ToggleCameraRotate write. Other code can ask which of four directions the camera faces, turn
 * directional input into grid moves relative to that view, and animate the Follow target to a
 * cell.
 */
using Cinemachine;
using UnityEngine;
using UnityEngine.EventSystems;
using _PulseParticalDesigner.Scripts.Enums;
using _PulseParticalDesigner.Scripts.PlayerInput;
using _PulseParticalDesigner.Scripts.Particless;
using WeldeRen.Scripts.Animations;

namespace _PulseParticalDesigner.Scripts.Camera
{
    public class CameraController : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake; the last instance to wake is the one other code reaches.
        /// </summary>
        public static CameraController CameraControllerInstance;
        private bool isZooming = false;
        private bool isRotating = false;
        /// <summary>
        /// The Follow target's euler angles, captured when a drag starts; rotation targets during
        /// the drag are built relative to it.
        /// </summary>
        private Vector3 rotationOffset = Vector3.zero;

        private void Awake()
        {
            CameraControllerInstance = this;
        }

        private void Update()
        {
            if (!ParticleCreatorSettings.ParticleCreatorSettingsInstance.isFileLoaded)
            {
                return;
            }

            HandleCameraZoom();
            HandleCameraRotate();
        }


        public void ToggleCameraZoom(bool newState)
        {
            ParticleCreatorSettings.ParticleCreatorSettingsInstance.allowZoomOnCamera = newState;
        }

        public void ToggleCameraRotate(bool newState)
        {
            ParticleCreatorSettings.ParticleCreatorSettingsInstance.allowRotateOnCamera = newState;
        }

        /// <summary>
        /// Sorts the camera's yaw into four buckets: 225-315 is Right, 45-135 Left, 135-225 Back,
        /// and anything else Forward. Bounds are inclusive and checked in this order, so a yaw of
        /// 135 reads Left and 225 reads Right.
        /// </summary>
        public CameraDirection ReturnCurrentDirection()
        {
            var eulerAngles = ParticleCreatorSettings.ParticleCreatorSettingsInstance.orbitalCamera.transform.rotation
                .eulerAngles;

            if (IsBetween(225, 315, eulerAngles.y))
            {
                return CameraDirection.Right;
            }

            if (IsBetween(45, 135, eulerAngles.y))
            {
                return CameraDirection.Left;
            }

            if (IsBetween(135, 225, eulerAngles.y))
            {
                return CameraDirection.Back;
            }

            return CameraDirection.Forward;
        }

        /// <summary>
        /// Indexed by camera direction, from 0 Forward to 3 Right; moving one index along the ring
        /// turns a move by a quarter turn.
        /// </summary>
        private Vector2[] moveOffsets = new Vector2[]
        {
            new Vector2(0, 1),
            new Vector2(1, 0),
            new Vector2(0, -1),
            new Vector2(-1, 0)
        };

        /// <summary>
        /// Returns the move for the first true flag in the order up, left, back, right, or zero if
        /// none is set. Each flag adds 0, 1, 2 or 3 to the camera's index, wrapping at 4. Facing
        /// Left (index 1), isLeft gives index 2, which is (0, -1); isRight gives 4, which wraps to
        /// 0, which is (0, 1).
        /// </summary>
        public Vector2 ReturnMoveOffset(bool isUp, bool isLeft, bool isBack, bool isRight)
        {
            var currentDirection = ReturnCurrentDirection();
            var currentIndex = 0;

            switch (currentDirection)
            {
                case CameraDirection.Forward:
                    currentIndex = 0;
                    break;
                case CameraDirection.Left:
                    currentIndex = 1;
                    break;
                case CameraDirection.Back:
                    currentIndex = 2;
                    break;
                case CameraDirection.Right:
                    currentIndex = 3;
                    break;
            }

            if (isUp)
            {
                return moveOffsets[currentIndex];
            }

            if (isLeft)
            {
                return currentIndex + 1 < moveOffsets.Length ? moveOffsets[currentIndex + 1] : moveOffsets[currentIndex - 3];
            }

            if (isBack)
            {
                return currentIndex + 2 < moveOffsets.Length ? moveOffsets[currentIndex + 2] : moveOffsets[currentIndex - 2];
            }

            if (isRight)
            {
                return currentIndex + 3 < moveOffsets.Length ? moveOffsets[currentIndex + 3] : moveOffsets[currentIndex - 1];
            }

            return Vector2.zero;
        }

        /// <summary>
        /// Inclusive range test that accepts its bounds in either order; equal bounds return false.
        /// </summary>
        private bool IsBetween(int a, int b, float c)
        {
            if (a == b)
            {
                return false;
            }

            if (a > b)
            {
                return c <= a && c >= b;
            }
            else
            {
                return c <= b && c >= a;
            }
        }

        public void UpdateFollowPosition(Vector3 newPosition, int currentLayer, int cellSize)
        {
            if (ParticleCreatorSettings.ParticleCreatorSettingsInstance.orbitalCamera == null ||
                ParticleCreatorSettings.ParticleCreatorSettingsInstance.orbitalCamera.Follow == null ||
                !ParticleCreatorSettings.ParticleCreatorSettingsInstance.isFileLoaded)
            {
                return;
            }

            // Integer division, so cellSize 3 gives an offset of 1. With newPosition (4, y, 6),
            // layer 2 and cellSize 2, the target is (5, 4, 7); newPosition.y is not used.
            var offset = cellSize / 2;
            var followPosition = new Vector3(newPosition.x + offset, currentLayer * cellSize, newPosition.z + offset);

            AnimationController.AnimateTransform()
                .AnimationSpeed(ParticleCreatorSettings.ParticleCreatorSettingsInstance.animationSpeed)
                .AnimationType(WeldeRen.Scripts.Animations.AnimationType.MoveOriginToTargetWorld)
                .SetVector3Target(followPosition)
                .AnimationCancelDistance(0.1f)
                .Animate(ParticleCreatorSettings.ParticleCreatorSettingsInstance.orbitalCamera.Follow, true);
        }
        
        /// <summary>
        /// Turns the horizontal mouse distance from screen centre into a yaw change of one degree
        /// per ten pixels, added to the yaw captured at drag start. On a 1920-wide screen, mouse x
        /// 1160 adds (0, -20, 0). Right of centre turns negative, left of centre positive, and the
        /// exact centre adds nothing.
        /// </summary>
        private Vector3 ReturnNewRotateWithClamp()
        {
            int screenCentreX = UnityEngine.Screen.width / 2;
            var mousePosition = CustomPlayerInput.CustomPlayerInputInstance.mouseAxisX;

            var amountToAdd = Mathf.Abs(screenCentreX - mousePosition) / 10f;

            Vector3 newVector = mousePosition > screenCentreX ? new Vector3(0, -amountToAdd, 0) :
                mousePosition < screenCentreX ? new Vector3(0, amountToAdd, 0) :
                Vector3.zero;

            return rotationOffset + newVector;
        }
        
        

        #region Handles

        private void HandleCameraZoom()
        {
            if (!ParticleCreatorSettings.ParticleCreatorSettingsInstance.allowZoomOnCamera ||
                EventSystem.current.IsPointerOverGameObject())
            {
                return;
            }

            var scrollY = CustomPlayerInput.CustomPlayerInputInstance.mouseScrollY;

            if (scrollY == 0)
            {
                isZooming = false;
                return;
            }

            isZooming = true;

            var fieldOfView = ParticleCreatorSettings.ParticleCreatorSettingsInstance.orbitalCamera.m_Lens.FieldOfView;

            // Each frame with scroll input, scrolling up narrows the field of view by
            // scrollAnimationSpeed, zooming in; scrolling down widens it.
            if (scrollY > 0)
            {
                fieldOfView -= ParticleCreatorSettings.ParticleCreatorSettingsInstance.scrollAnimationSpeed;
            }
            else
            {
                fieldOfView += ParticleCreatorSettings.ParticleCreatorSettingsInstance.scrollAnimationSpeed;
            }

            ParticleCreatorSettings.ParticleCreatorSettingsInstance.orbitalCamera.m_Lens.FieldOfView = fieldOfView;
        }

        private void HandleCameraRotate()
        {
            if (!ParticleCreatorSettings.ParticleCreatorSettingsInstance.allowRotateOnCamera ||
                EventSystem.current.IsPointerOverGameObject())
            {
                return;
            }

            if (CustomPlayerInput.CustomPlayerInputInstance.holdLeftMouse)
            {
                // On the first held frame, capture the current rotation so the drag target starts
                // from where the camera already is.
                if (!isRotating)
                {
                    rotationOffset = ParticleCreatorSettings.ParticleCreatorSettingsInstance.orbitalCamera.Follow
                        .rotation.eulerAngles;
                }

                isRotating = true;

                AnimationController.AnimateTransform()
                    .AnimationSpeed(ParticleCreatorSettings.ParticleCreatorSettingsInstance.animationSpeed)
                    .AnimationType(WeldeRen.Scripts.Animations.AnimationType.RotateOriginToTargetWorld)
                    .SetVector3Target(ReturnNewRotateWithClamp())
                    .AnimationCancelDistance(0.1f)
                    .Animate(ParticleCreatorSettings.ParticleCreatorSettingsInstance.orbitalCamera.Follow, true);
            }
            else
            {
                // While the button is not held, the offset tracks the live rotation, so a new drag
                // never jumps back to an old angle.
                rotationOffset = ParticleCreatorSettings.ParticleCreatorSettingsInstance.orbitalCamera.Follow
                    .rotation
                    .eulerAngles;
                isRotating = false;
            }
        }

        #endregion
    }
}
