/*
 * Shows or hides its own GameObject when a tab menu selects it.
 */
using UnityEngine;

namespace WeldeRen.Scripts.Menus
{
    public class CustomMenu : MonoBehaviour
    {
        public void ToggleMenu(bool state)
        {
            gameObject.SetActive(state);
        }
    }
}
