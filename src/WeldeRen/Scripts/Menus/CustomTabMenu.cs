/*
 * Pairs tabs with menus by list position. Awake gives each tab its index, and ClickTab shows the
 * matching menu, hides the rest, recolours the tabs and raises tabClickEvent. Tab enter and leave
 * events are raised by the tabs themselves.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace WeldeRen.Scripts.Menus
{
    public class CustomTabMenu : MonoBehaviour
    {
        [HideInInspector]
        public UnityEvent<int> tabEnterEvent = new();
        [HideInInspector]
        public UnityEvent<int> tabLeaveEvent = new();
        [HideInInspector]
        public UnityEvent<int> tabClickEvent = new();
    
        [Header("Menu Items")]
        [SerializeField] private List<CustomTab> customTabs;
        [SerializeField] private List<CustomMenu> customMenus;

        [Header("Color")]
        [SerializeField] private Color selectedTabColor;
        [SerializeField] private Color normalTabColor;

        private void Awake()
        {
            for (int i = 0; i < customTabs.Count; i++)
            {
                customTabs[i].SetupTab(this, i);
            }
        }
    
        public void ClickTab(int index)
        {
            // The loop runs over the menu count and indexes tabs by the same i, so customTabs
            // needs at least as many entries. For example, index 1 of three shows menu 1 and hides
            // menus 0 and 2. An index that matches no menu hides all of them and leaves every tab
            // normal.
            for (int i = 0; i < customMenus.Count; i++)
            {
                customMenus[i].ToggleMenu(i == index);
                customTabs[i].ChangeColor(i == index ? selectedTabColor : normalTabColor);
            }
        
            tabClickEvent.Invoke(index);
        }

        public GameObject SpawnMenuItem(GameObject prefab, string prefabName, int menuIndex)
        {
            // The new item is parented under the chosen menu, so it shows and hides along with it.
            GameObject newMenuItem = Instantiate(prefab, customMenus[menuIndex].transform);
            newMenuItem.name = prefabName;
            return newMenuItem;
        }
    }
}
