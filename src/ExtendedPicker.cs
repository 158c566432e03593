using System.Collections.Generic;
using Xamarin.Forms;

namespace telvelio
{
    /// <summary>
    /// A picker built from a key to text dictionary: it shows the texts and is read and set by key.
    /// </summary>
    class ExtendedPicker : Picker
    {
        List<string> keys = new List<string>();

        public ExtendedPicker()
        {
        }

        public ExtendedPicker(Dictionary<string, string> items)
        {
            SetItems(items);
        }

        /// <summary>
        /// Replaces the items; nothing is selected afterwards.
        /// </summary>
        public void SetItems(Dictionary<string, string> items)
        {
            SelectedIndex = -1;
            keys.Clear();
            Items.Clear();
            foreach (var item in items)
            {
                keys.Add(item.Key);
                Items.Add(item.Value);
            }
        }

        /// <summary>
        /// The key of the selected item, or null when nothing is selected.
        /// </summary>
        public string GetSelection()
        {
            if (SelectedIndex < 0 || SelectedIndex >= keys.Count)
            {
                return null;
            }
            return keys[SelectedIndex];
        }

        /// <summary>
        /// Selects the item with the key; an unknown key leaves the selection as it is and gives false.
        /// </summary>
        public bool SetSelection(string key)
        {
            int index = keys.IndexOf(key);
            if (index < 0)
            {
                return false;
            }
            SelectedIndex = index;
            return true;
        }
    }
}
