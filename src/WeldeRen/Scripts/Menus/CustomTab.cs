/*
 * One tab button of a CustomTabMenu. SetupTab caches the components, stores the menu and the tab's
 * index, and hooks the click. After that, clicks and pointer enter and exit are forwarded to the
 * menu along with that index.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace WeldeRen.Scripts.Menus 
{
    [RequireComponent(typeof(Button))]
    [RequireComponent(typeof(UnityEngine.UI.Image))]
    public class CustomTab : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        private Button _button;
        private UnityEngine.UI.Image _image;
        
        private CustomTabMenu _customTabMenu;
        private int _index;

        public void SetupTab(CustomTabMenu customTabMenu, int index)
        {
            _button = GetComponent<Button>();
            _image = GetComponent<UnityEngine.UI.Image>();
            _customTabMenu = customTabMenu;
            _index = index;
            // Each SetupTab call adds another listener, so calling it twice forwards every click
            // twice.
            _button.onClick.AddListener(ClickButton);
        }
        
        public void ChangeColor(Color newColor)
        {
            // Before SetupTab has run, _image is also unset, so colour changes are skipped.
            if(_customTabMenu == null) return;
            _image.color = newColor;
        }

        public void ClickButton()
        {
            _customTabMenu.ClickTab(_index);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            _customTabMenu.tabEnterEvent.Invoke(_index);
        }
        
        public void OnPointerExit(PointerEventData eventData)
        {
            _customTabMenu.tabLeaveEvent.Invoke(_index);
        }
    }
}
