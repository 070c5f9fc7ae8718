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
            // isHolding follows the key every frame and isOn marks the first frame up after a hold.
            // So holdAction runs on every frame the key is down and releaseAction once on release.
            if (Input.GetKey(hotkey))
            {
                isHolding = true;
                isOn = false;
            }

            else
            {
                isOn = isHolding;
                isHolding = false;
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
