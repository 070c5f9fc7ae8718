/*
 * Invokes one UnityEvent when a chosen key, or any key, goes down, and optionally once at Start;
 * the key check runs in Update every frame.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Michsky.UI.Shift
{
    public class PressKeyEvent : MonoBehaviour
    {
        [Header("Key")]
        [SerializeField] public KeyCode hotkey;
        public bool pressAnyKey;
        public bool invokeAtStart;
        [Header("Action")]
        [SerializeField] public UnityEvent pressAction;

        void Start()
        {
            if (invokeAtStart == true)
            {
                pressAction.Invoke();
            }
        }

        // Update is called once per frame
        void Update()
        {
            // With pressAnyKey set the hotkey is ignored; both checks fire only on the frame a key
            // goes down, so holding it fires once.
            if (pressAnyKey == true)
            {
                if (Input.anyKeyDown)
                {
                    pressAction.Invoke();
                }
            }

            else
            {
                if (Input.GetKeyDown(hotkey))
                {
                    pressAction.Invoke();
                }
            }
        }
    }
}
