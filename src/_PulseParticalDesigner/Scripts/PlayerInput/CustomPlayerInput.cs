/*
 * Turns Input System actions into public fields that other scripts poll. Awake creates the
 * generated PlayerInputActions and subscribes callbacks. Click fields are one-frame pulses: they
 * are set true when their action performs and cleared in LateUpdate. Hold fields stay true from
 * performed until canceled, and the mouse fields keep the last value read. OnEnable and OnDisable
 * switch the whole action set on and off.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace _PulseParticalDesigner.Scripts.PlayerInput
{
    public class CustomPlayerInput : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Awake; other scripts reach the input state through this.
        /// </summary>
        public static CustomPlayerInput CustomPlayerInputInstance;
        private PlayerInputActions playerInputActions;
        private PlayerInputActions.MouseControlsActions mouseControlsActions;
        private PlayerInputActions.KeyboardControlsActions keyboardControlsActions;

        [Header("MouseControlsActions")] public bool clickLeftMouse = false;
        public bool holdLeftMouse = false;
        public float mouseScrollY = 0;
        /// <summary>
        /// Read from the MouseAxisX action; the camera compares it with half the screen width, so
        /// it is used as a horizontal pointer coordinate.
        /// </summary>
        public float mouseAxisX = 0;

        [Header("KeyboardControlsActions")]
        public bool wClick = false;
        public bool aClick = false;
        public bool sClick = false;
        public bool dClick = false;
        public bool upClick = false;	
        public bool downClick = false;
        public bool wHold = false;
        public bool aHold = false;
        public bool sHold = false;
        public bool dHold = false;

        private void Awake()
        {
            CustomPlayerInputInstance = this;
            playerInputActions = new PlayerInputActions();

            mouseControlsActions = playerInputActions.MouseControls;
            keyboardControlsActions = playerInputActions.KeyboardControls;

            mouseControlsActions.MouseScrollY.performed += x => { mouseScrollY = x.ReadValue<float>(); };
            mouseControlsActions.MouseAxisX.performed += x => { mouseAxisX = x.ReadValue<float>(); };
            // Clicks handle only performed; nothing but LateUpdate sets them back to false.
            mouseControlsActions.MouseLeftClick.performed += x => { clickLeftMouse = true; };
            mouseControlsActions.MouseLeftHold.performed += x => { holdLeftMouse = true; };
            mouseControlsActions.MouseLeftHold.canceled += x => { holdLeftMouse = false; };

            keyboardControlsActions.wClick.performed += x => { wClick = true; };
            keyboardControlsActions.aClick.performed += x => { aClick = true; };
            keyboardControlsActions.sClick.performed += x => { sClick = true; };
            keyboardControlsActions.dClick.performed += x => { dClick = true; };
            keyboardControlsActions.wHold.performed += _ => { wHold = true; };
            keyboardControlsActions.wHold.canceled += _ => { wHold = false; };
            keyboardControlsActions.aHold.performed += _ => { aHold = true; };
            keyboardControlsActions.aHold.canceled += _ => { aHold = false; };
            keyboardControlsActions.sHold.performed += _ => { sHold = true; };
            keyboardControlsActions.sHold.canceled += _ => { sHold = false; };
            keyboardControlsActions.dHold.performed += _ => { dHold = true; };
            keyboardControlsActions.dHold.canceled += _ => { dHold = false; };
            keyboardControlsActions.upClick.performed += _ => { upClick = true; };
            keyboardControlsActions.downClick.performed += _ => { downClick = true; };
        }
        /// <summary>
        /// Runs after every Update call, so a click set by a callback is seen by all Updates for
        /// one frame and then reset. Hold flags and mouse values are not cleared here.
        /// </summary>
        private void LateUpdate()
        {
           
            clickLeftMouse = false;
            wClick = false;
            aClick = false;
            sClick = false;
            dClick = false;
            upClick = false;
            downClick= false;
        }

        /// <summary>
        /// Awake runs before OnEnable, so playerInputActions already exists here.
        /// </summary>
        private void OnEnable()
        {
            playerInputActions.Enable();
        }

        private void OnDisable()
        {
            playerInputActions.Disable();
        }
    }
}
