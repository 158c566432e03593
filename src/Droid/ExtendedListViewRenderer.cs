using System;
using System.Collections;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(telvelio.ExtendedListView), typeof(telvelio.Droid.ExtendedListViewRenderer))]

namespace telvelio.Droid
{
	/// <summary>
	/// The platform's list for ExtendedListView: a reset rebuilds its rows, and when auto-scrolling is
	/// prevented the row the user was reading stays in place while rows are inserted above it.
	/// </summary>
	public class ExtendedListViewRenderer : ListViewRenderer
	{
		protected override void OnElementChanged(ElementChangedEventArgs<ListView> e)
		{
			base.OnElementChanged(e);
			if (e.OldElement is ExtendedListView old)
			{
				old.ResetListView = null;
				old.AutoScrollingPrevented -= KeepPosition;
			}
			if (e.NewElement is ExtendedListView list)
			{
				list.ResetListView = Control.InvalidateViews;
				list.AutoScrollingPrevented += KeepPosition;
			}
		}

		/// <summary>
		/// The page inserts its rows right after asking, so the row's new position is looked up once that is done.
		/// </summary>
		void KeepPosition(object sender, EventArgs e)
		{
			var items = Element.ItemsSource as IList;
			int first = Control.FirstVisiblePosition;
			if (items == null || first >= items.Count)
				return;
			object reading = items[first];
			Control.Post(() => Control.ViewTreeObserver.AddOnPreDrawListener(new PreDraw(Control, Math.Max(0, items.IndexOf(reading)), 0)));
		}
	}
}
