using UnityEngine;
using UnityEngine.Events;

namespace Michsky.UI.Shift
{
    public class HoldKeyEvent : MonoBehaviour
    {
        [Header("Key")]
        [SerializeField] public KeyCode hotkey;
        [Header("Action")]
        [SerializeField] public UnityEvent holdAction;
        [SerializeField] public UnityEvent releaseAction;

        bool isOn;
        bool isHolding;

        // Update is called once per frame
        void Update()
        {
            // Both flags are rebuilt from the key state every frame. So holdAction runs on every
            // frame the key is down and releaseAction on every frame it is up.
            if (Input.GetKey(hotkey))
            {
                isHolding = true;
                isOn = false;
            }

            else
            {
                isHolding = false;
                isOn = true;
            }

            if (isOn == true && isHolding == false)
            {
                releaseAction.Invoke();
                isHolding = false;
                isOn = false;
            }

            else if (isOn == false && isHolding == true)
            {
                holdAction.Invoke();
                isHolding = true;
            }
        }
    }
}
