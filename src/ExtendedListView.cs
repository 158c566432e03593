using System;
using Xamarin.Forms;

namespace telvelio
{
    /// <summary>
    /// A list whose platform view can keep its scroll position and be reset by the page. The
    /// platform side sets ResetListView and listens to AutoScrollingPrevented.
    /// </summary>
    class ExtendedListView : ListView
    {
        public ExtendedListView(bool recycleCells)
            : base(recycleCells ? ListViewCachingStrategy.RecycleElement : ListViewCachingStrategy.RetainElement)
        {
        }

        /// <summary>
        /// When set, rows inserted above the visible ones do not move the list.
        /// </summary>
        public bool KeepScrollPosition { get; set; }

        /// <summary>
        /// Counts the resets asked for by the page.
        /// </summary>
        public int ResetCount { get; set; }

        public Action ResetListView { get; set; }

        public event EventHandler AutoScrollingPrevented;

        /// <summary>
        /// Asks the platform list to stay on its current first row through the next update.
        /// </summary>
        public void PreventAutoScrolling()
        {
            AutoScrollingPrevented?.Invoke(this, EventArgs.Empty);
        }
    }
}
