using System;
using System.Threading.Tasks;
using Xamarin.Forms;

using telvelio.shared.RPC;
using telvelio.shared;


using telvelio;

namespace telvelio
{
	/// <summary>
	/// Wires a ListView to an ObservableCollectionFast of items and a cell type C, and handles
	/// selection and rotation.
	/// </summary>
	class ListViewLayout<I, C>
		where I : IGenericListViewItem<I>
		where C : GenericViewCell<I>
	{
		public ListViewLayout(BaseContentPage page, AbsoluteLayout Absolute, bool recyleCells = false, ListView newListView = null)
		{
			if (newListView == null) {
				ListView = new ExtendedListView(recyleCells);
			} else {
				ListView = newListView;
			}

			ListView.HasUnevenRows = true;
            ListView.SeparatorVisibility = SeparatorVisibility.None;
			ListView.BackgroundColor = Color.Transparent;

			page.Rotated = Rotated;

			ListView.ItemsSource = new ObservableCollectionFast<I>();
			ListView.ItemTemplate = new DataTemplate(typeof(C));

			ListView.IsPullToRefreshEnabled = true;

            ListView.Header = new BoxView { HeightRequest = 0 };
            ListView.Footer = new BoxView { HeightRequest = 0 };

			// Selection is cleared straight away so the row does not stay highlighted and the same
			// item can be tapped again. Clearing raises this event with null, which the null check
			// at its start ignores.
			ListView.ItemSelected += async (sender, e) =>
			{
				if (e.SelectedItem == null)
				{
					return;
				}

				(sender as ListView).SelectedItem = null;

				if (ItemSelected != null)
				{
					await ItemSelected((I)e.SelectedItem);
				}
			};

			// When a layout is given, the list is sized to fill it.
			if (Absolute != null) {
				AbsoluteLayout.SetLayoutFlags(ListView, AbsoluteLayoutFlags.SizeProportional);
				AbsoluteLayout.SetLayoutBounds(ListView, new Rectangle(0, 0, 1, 1));
				Absolute.Children.Add(ListView);
			}
		}

        public Func<I, Task> ItemSelected;

		public ObservableCollectionFast<I> Items { get { return ListView.ItemsSource as ObservableCollectionFast<I>; } }

		public 	ListView ListView { get; private set; }

        public void KeepScrollPosition()
        {
            if (ListView is ExtendedListView)
            {
                (ListView as ExtendedListView).KeepScrollPosition = true;
                (ListView as ExtendedListView).PreventAutoScrolling();
            }
        }

		/// <summary>
		/// Bumps the reset counter on an extended list and forces a full rebind of the rows.
		/// </summary>
		public void Reset()
		{
			if (ListView is ExtendedListView) {
				var view = ListView as ExtendedListView;
				view.ResetCount++;
				if (view.ResetListView != null) {
					view.ResetListView();
				}
			}

			// Not sure why it is necessary to do this
			bool resetImagesHack = false;
			if (Device.OS == TargetPlatform.Windows && (resetImagesHack == false)) {
				// On Windows the source is swapped out and back in so every row gets rebuilt.
				var pastSource = ListView.ItemsSource;
				ListView.ItemsSource = new ObservableCollectionFast<I>();
				Items.Reset();
				ListView.ItemsSource = pastSource;
			} else {
				Items.Reset();
			}
		}

		void Rotated(double width, double height)
		{
			// apparently needed for correct layout of messages in both portrait and landscape dimensions
			this.Reset();
		}

		public void ScrollToTop()
		{
			if (Items != null && Items.Count > 0) {
				ListView.ScrollTo(Items[0], ScrollToPosition.Start, false);
			}
		}
	}
}
