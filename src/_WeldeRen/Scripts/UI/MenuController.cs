/*
 * Shows at most one menu GameObject, chosen by name from a serialized dictionary, and hides the
 * rest. Any frame with the pointer off UI hides them all.
 */
using AYellowpaper.SerializedCollections;
using UnityEngine;
using UnityEngine.EventSystems;

namespace _WeldeRen.Scripts.UI
{
    public class MenuController : MonoBehaviour
    {
        public SerializedDictionary<string, GameObject> menus = new SerializedDictionary<string, GameObject>();

        #region Main

        private void Start()
        {
            // An empty name matches no key unless one key is empty, so every menu starts hidden.
            ToggleMenu("");
        }

        private void Update()
        {
            if (!EventSystem.current.IsPointerOverGameObject())
            {
                ToggleMenu("");
            }
        }

        #endregion
        

        public void ToggleMenu(string menuName)
        {
            foreach (var key in menus.Keys)
            {
                menus[key].SetActive(menuName.Equals(key));
            }
        }
    }
}
