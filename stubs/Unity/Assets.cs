// Replacements for two outside assets that the scripts use: a dropdown and a slider wrapper
// (Michsky.UI.ModernUIPack) and a dictionary that the inspector can edit (AYellowpaper.SerializedCollections).
// Written from what the scripts call, no more.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Michsky.UI.ModernUIPack
{
    public class CustomDropdown : MonoBehaviour
    {
        [Serializable]
        public class Item
        {
            public string itemName = "Dropdown Item";
            public Sprite itemIcon;
        }

        public List<Item> dropdownItems = new();
        public int selectedItemIndex;
        public UnityEvent<int> dropdownEvent = new();

        public void CreateNewItem(string title, Sprite icon) => dropdownItems.Add(new Item { itemName = title, itemIcon = icon });

        /// <summary>Shows the items again; a selection past the end goes back to the first item.</summary>
        public void SetupDropdown()
        {
            if (selectedItemIndex >= dropdownItems.Count) selectedItemIndex = 0;
        }

        /// <summary>What a player's pick does: the item becomes the selection and dropdownEvent is raised.</summary>
        public void ChangeDropdownInfo(int itemIndex)
        {
            selectedItemIndex = itemIndex;
            dropdownEvent.Invoke(itemIndex);
        }
    }

    public class SliderManager : MonoBehaviour
    {
        public Slider mainSlider;
    }
}

namespace AYellowpaper.SerializedCollections
{
    [Serializable]
    public class SerializedDictionary<TKey, TValue> : Dictionary<TKey, TValue> { }
}
