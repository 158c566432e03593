using System;
using Xamarin.Forms;

namespace telvelio
{
    /// <summary>
    /// A toolbar item a page can find again by its Tag.
    /// </summary>
    class ExtendedToolbarItem : ToolbarItem
    {
        public string Tag { get; set; }

        public ExtendedToolbarItem(string name, string icon, Action activated, ToolbarItemOrder order = ToolbarItemOrder.Default, int priority = 0)
            : base(name, icon, activated, order, priority)
        {
        }
    }
}
