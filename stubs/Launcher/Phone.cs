// Stands in for Android's part of starting and showing the app: it starts MainActivity as the home screen does
// and, in place of Forms' Android renderer, shows the visible page as text and takes the user's touches.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using telvelio.Droid;
using telvelio.system;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace telvelio.launcher
{
	/// <summary>
	/// One started app on this device: its activity, the pages it shows and what the user can touch on them.
	/// All of it runs on the main thread, the one that called Start.
	/// </summary>
	public sealed class Phone
	{
		/// <summary>
		/// A numbered view of the visible page: what it is, its text, and the element it stands for.
		/// </summary>
		public sealed class Item
		{
			public string Kind;
			public string Text;
			public Element Element;
			public ListView List;
			public int Row;

			public override string ToString() => Kind + ": " + Text;
		}

		/// <summary>
		/// An alert or action sheet waiting for the user's answer.
		/// </summary>
		sealed class Dialog
		{
			public string Text;
			public AlertArguments Alert;
			public ActionSheetArguments Sheet;
		}

		readonly List<Dialog> dialogs = new List<Dialog>();
		readonly HashSet<Page> shown = new HashSet<Page>();
		/// <summary>
		/// The cell shown for each row's item, per list: a list that recycles cells makes a new one on each look.
		/// </summary>
		readonly ConditionalWeakTable<ListView, Dictionary<object, Cell>> cells = new ConditionalWeakTable<ListView, Dictionary<object, Cell>>();
		/// <summary>
		/// The source each shown image was last loaded from.
		/// </summary>
		readonly ConditionalWeakTable<Image, ImageSource> loaded = new ConditionalWeakTable<Image, ImageSource>();
		(Activity activity, int code, Intent intent)? picker;
		Page printed;

		public MainActivity Activity { get; private set; }

		/// <summary>
		/// Told each line the phone shows by itself: dialogs and pickers.
		/// </summary>
		public Action<string> Show = line => Host.Show(line);

		/// <summary>
		/// Starts the app as the home screen does (or as a tapped link does, when a URI is given), against the
		/// backend at api; the data folder is Host.DataFolder.
		/// </summary>
		public static Phone Start(string api, string uri = null)
		{
			var phone = new Phone();
			new SimpleResolver { ApiHost = api, MediaHost = api }.Activate();
			Host.StartForResult = (activity, intent, code) =>
			{
				phone.picker = (activity, code, intent);
				phone.Show(intent.Describe() + " (answer with: file PATH)");
			};
			MessagingCenter.Subscribe<Page, AlertArguments>(phone, Page.AlertSignalName, (page, args) => phone.Open(new Dialog
			{
				Alert = args,
				Text = "alert: " + args.Title + ": " + args.Message + " [" + string.Join(" / ", new[] { args.Accept, args.Cancel }.Where(b => b != null)) + "]",
			}));
			MessagingCenter.Subscribe<Page, ActionSheetArguments>(phone, Page.ActionSheetSignalName, (page, args) => phone.Open(new Dialog
			{
				Sheet = args,
				Text = "choose: " + args.Title + " [" + string.Join(" / ", args.Buttons.Concat(new[] { args.Destruction, args.Cancel }).Where(b => b != null)) + "]",
			}));
			var intent = uri == null ? new Intent(Intent.ActionMain) : new Intent(Intent.ActionView, Android.Net.Uri.Parse(uri));
			phone.Activity = new MainActivity { Intent = intent };
			phone.Activity.PerformCreate(null);
			phone.Activity.PerformStart();
			phone.Activity.PerformResume();
			phone.RunPending();
			return phone;
		}

		/// <summary>
		/// Leaves the app: the activity pauses and stops, the app sleeps, and its properties are written.
		/// </summary>
		public void Stop()
		{
			Activity.PerformPause();
			Activity.PerformStop();
			Task save = Application.Current.SavePropertiesAsync();
			RunUntil(() => save.IsCompleted, TimeSpan.FromSeconds(5));
			MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
			MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
		}

		void Open(Dialog dialog)
		{
			dialogs.Add(dialog);
			Show(dialog.Text);
		}

		/// <summary>
		/// The alert or action sheet on top, if one waits for an answer.
		/// </summary>
		public string PendingDialog => dialogs.Count > 0 ? dialogs[dialogs.Count - 1].Text : null;

		#region pages

		/// <summary>
		/// The pages from the given one down to the one shown: containers' current pages, a side menu's
		/// menu while it is open, else its detail.
		/// </summary>
		static List<Page> Path(Page page)
		{
			var path = new List<Page>();
			while (page != null)
			{
				path.Add(page);
				if (page is FlyoutPage flyout)
					page = flyout.IsPresented ? flyout.Flyout : flyout.Detail;
				else
					page = (page as IPageContainer<Page>)?.CurrentPage;
			}
			return path;
		}

		static Page Root
		{
			get
			{
				Page main = Application.Current?.MainPage;
				if (main == null)
					return null;
				var modals = main.Navigation.ModalStack;
				return modals.Count > 0 ? modals[modals.Count - 1] : main;
			}
		}

		/// <summary>
		/// The page the user sees: the top modal, else the detail's current page, or the side menu while it is open.
		/// </summary>
		public Page Page => Path(Root).LastOrDefault();

		/// <summary>
		/// The pages on the screen from the root down: a side menu page and its detail are both attached.
		/// </summary>
		static IEnumerable<Page> OnScreen(Page page)
		{
			if (page == null)
				yield break;
			yield return page;
			if (page is FlyoutPage flyout)
			{
				foreach (Page p in OnScreen(flyout.Flyout))
					yield return p;
				foreach (Page p in OnScreen(flyout.Detail))
					yield return p;
			}
			else if (page is IPageContainer<Page> container)
			{
				foreach (Page p in OnScreen(container.CurrentPage))
					yield return p;
			}
		}

		/// <summary>
		/// What the renderer does when pages come and go: the pages that left disappear, the new ones are
		/// enabled and appear.
		/// </summary>
		void Sync()
		{
			var now = OnScreen(Root).ToList();
			foreach (Page gone in shown.Where(p => !now.Contains(p)).Reverse().ToList())
			{
				shown.Remove(gone);
				gone.SendDisappearing();
			}
			foreach (Page page in now)
			{
				if (shown.Add(page))
				{
					page.IsPlatformEnabled = true;
					Render(page);
					page.SendAppearing();
				}
			}
		}

		static readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> renderers = new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();

		/// <summary>
		/// What Forms' platform does for a shown page's views, also those added while it is shown: each view whose
		/// type has a renderer registered (ExportRenderer) gets one.
		/// </summary>
		static void Render(Page page)
		{
			page.DescendantAdded -= Rendered;
			page.DescendantAdded += Rendered;
			foreach (Element element in page.Descendants())
				Render(element);
		}

		static void Rendered(object sender, ElementEventArgs e) => Render(e.Element);

		static void Render(Element element)
		{
			if (element is VisualElement view && !renderers.TryGetValue(view, out _) && Registrar.Registered.GetHandlerForObject<IVisualElementRenderer>(view) is IVisualElementRenderer renderer)
			{
				renderers.Add(view, renderer);
				renderer.SetElement(view);
			}
		}

		/// <summary>
		/// Runs the main thread's work that is due, keeping the pages in step.
		/// </summary>
		public void RunPending()
		{
			do
			{
				Sync();
				Activity.Window.DecorView.ViewTreeObserver.DispatchOnPreDraw();
			}
			while (Looper.MainLooper.RunPending() > 0);
		}

		/// <summary>
		/// Runs the main thread's queue until the condition holds or the time is up; returns the condition.
		/// </summary>
		public bool RunUntil(Func<bool> condition, TimeSpan timeout)
		{
			DateTime end = DateTime.UtcNow + timeout;
			while (true)
			{
				RunPending();
				if (condition())
					return true;
				if (DateTime.UtcNow >= end)
					return false;
				Looper.MainLooper.Run(TimeSpan.FromMilliseconds(20));
			}
		}

		/// <summary>
		/// True when the visible page is another than the one last printed.
		/// </summary>
		public bool PageChanged => Page != printed;

		#endregion

		#region screen

		/// <summary>
		/// The numbered views of the visible page, in layout order.
		/// </summary>
		public List<Item> Items()
		{
			var items = new List<Item>();
			if (Page is ContentPage content)
				Walk(content.Content, items, false);
			return items;
		}

		/// <summary>
		/// The toolbar's items: those of the visible page and of the pages that hold it.
		/// </summary>
		public List<ToolbarItem> ToolbarItems() => Path(Root).SelectMany(p => p.ToolbarItems).ToList();

		/// <summary>
		/// The visible page as text: its title, toolbar items, numbered views and a waiting dialog.
		/// </summary>
		public string Screen()
		{
			printed = Page;
			var text = new StringBuilder();
			text.Append("== ").Append(printed?.Title).AppendLine(" ==");
			var toolbar = ToolbarItems();
			if (toolbar.Count > 0)
				text.AppendLine("toolbar: " + string.Join("  ", toolbar.Select((t, i) => (i + 1) + " " + t.Text + (t.IsEnabled ? "" : " (disabled)"))));
			var items = Items();
			for (int i = 0; i < items.Count; i++)
				text.Append(i + 1).Append(' ').AppendLine(items[i].ToString());
			if (PendingDialog != null)
				text.AppendLine(PendingDialog);
			return text.ToString().TrimEnd();
		}

		/// <summary>
		/// Icon-font glyphs (private use characters) can't be read as text.
		/// </summary>
		static string Readable(string text)
		{
			if (text == null)
				return null;
			text = new string(text.Where(c => c < '\ue000' || c > '\uf8ff').ToArray()).Replace('\n', ' ').Trim();
			return text.Length == 0 ? null : text;
		}

		static string TextOf(Label label) => Readable(label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text);

		static string SourceOf(ImageSource source)
		{
			if (source is FileImageSource file)
				return file.File;
			if (source is UriImageSource uri)
				return uri.Uri?.ToString();
			return source == null ? "(none)" : "(picture)";
		}

		/// <summary>
		/// All readable texts under an element, for rows and tappable views.
		/// </summary>
		static IEnumerable<string> Texts(Element element)
		{
			if (element is VisualElement visual && !visual.IsVisible)
				yield break;
			string own = null;
			if (element is Label label)
				own = TextOf(label);
			else if (element is Button button)
				own = Readable(button.Text);
			else if (element is InputView input && !(input is SearchBar))
				own = Readable(input is Entry entry ? entry.Text ?? entry.Placeholder : ((Editor)input).Text ?? ((Editor)input).Placeholder);
			if (own != null)
				yield return own;
			foreach (Element child in Children(element))
				foreach (string text in Texts(child))
					yield return text;
		}

		/// <summary>
		/// The element's children in layout order: a grid's by row and column.
		/// </summary>
		static IEnumerable<Element> Children(Element element)
		{
			IEnumerable<Element> children = element is ListView ? Enumerable.Empty<Element>() : element.LogicalChildren;
			if (element is Grid)
				children = children.OrderBy(c => Grid.GetRow((BindableObject)c)).ThenBy(c => Grid.GetColumn((BindableObject)c));
			return children.ToList();
		}

		static bool Tappable(View view) => view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

		void Walk(Element element, List<Item> items, bool inTap)
		{
			// A view collapsed to no height shows nothing and takes no tap.
			if (element == null || (element is VisualElement visual && (!visual.IsVisible || visual.HeightRequest == 0)))
				return;
			void Add(string kind, string text) => items.Add(new Item { Kind = kind, Text = text + (((VisualElement)element).IsEnabled ? "" : " (disabled)"), Element = element });
			switch (element)
			{
				case Button button:
					Add("button", Readable(button.Text) ?? "(icon)");
					return;
				case Entry entry:
					Add("entry", string.IsNullOrEmpty(entry.Text) ? "(" + entry.Placeholder + ")" : entry.IsPassword ? new string('*', entry.Text.Length) : entry.Text);
					return;
				case Editor editor:
					Add("editor", string.IsNullOrEmpty(editor.Text) ? "(" + editor.Placeholder + ")" : editor.Text);
					return;
				case SearchBar search:
					Add("search", string.IsNullOrEmpty(search.Text) ? "(" + search.Placeholder + ")" : search.Text);
					return;
				case Switch toggle:
					Add("switch", toggle.IsToggled ? "on" : "off");
					return;
				case WebView web:
					var native = renderers.TryGetValue(web, out IVisualElementRenderer shows) ? ((WebViewRenderer)shows).Control : null;
					Add("web", (web.Source as UrlWebViewSource)?.Url + (native == null ? "" : native.Settings.LoadsImagesAutomatically ? " (loads images)" : " (loads no images)"));
					return;
				case Picker picker:
					Add("picker", (picker.Title != null ? picker.Title + " = " : "") + (picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "(none)"));
					return;
				case ListView list:
					Walk(list.Header as Element, items, inTap);
					var rows = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
					var kept = cells.GetValue(list, Follow);
					var now = new Dictionary<object, Cell>(ReferenceEqualityComparer.Instance);
					for (int i = 0; i < rows.Count; i++)
					{
						// Android's cell renderer sends each cell it shows its Appearing.
						object data = ((ITemplatedItemsView<Cell>)list).ListProxy[i];
						if (!kept.TryGetValue(data, out Cell row))
							(row = rows[i]).SendAppearing();
						now[data] = row;
						items.Add(new Item { Kind = "row", Text = string.Join(" | ", RowTexts(row)), Element = row, List = list, Row = i });
						if (row is ViewCell cell)
							Walk(cell.View, items, true);
					}
					cells.AddOrUpdate(list, now);
					Walk(list.Footer as Element, items, inTap);
					return;
			}
			if (element is View view && Tappable(view))
			{
				Add("tap", string.Join(" | ", Texts(element).DefaultIfEmpty(element is Image image ? SourceOf(image.Source) : element is Label glyph && !string.IsNullOrEmpty(glyph.Text) ? "icon " + ((int)glyph.Text[0]).ToString("x") : "(" + element.GetType().Name + ")")));
				inTap = true;
			}
			else if (!inTap && element is Label label && TextOf(label) != null)
				Add("label", TextOf(label));
			else if (!inTap && element is Image image && image.Source != null)
				Add("image", SourceOf(image.Source));
			if (element is Image shownImage)
				Load(shownImage);
			foreach (Element child in Children(element))
				Walk(child, items, inTap);
		}

		/// <summary>
		/// A new table of a list's cells, emptied when the list's items are reset: Android's list then binds the rows it shows anew.
		/// </summary>
		Dictionary<object, Cell> Follow(ListView list)
		{
			((INotifyCollectionChanged)((ITemplatedItemsView<Cell>)list).TemplatedItems).CollectionChanged += (sender, e) =>
			{
				if (e.Action == NotifyCollectionChangedAction.Reset)
					cells.AddOrUpdate(list, new Dictionary<object, Cell>(ReferenceEqualityComparer.Instance));
			};
			return new Dictionary<object, Cell>(ReferenceEqualityComparer.Instance);
		}

		/// <summary>
		/// What Forms' image renderer does for a shown image: its source is loaded through the image source
		/// handler registered for its type; a failed load shows nothing.
		/// </summary>
		void Load(Image image)
		{
			if (image.Source == null || (loaded.TryGetValue(image, out ImageSource last) && last == image.Source))
				return;
			loaded.AddOrUpdate(image, image.Source);
			Registrar.Registered.GetHandlerForObject<Xamarin.Forms.Platform.Android.IImageSourceHandler>(image.Source)?.LoadImageAsync(image.Source, Activity);
		}

		static IEnumerable<string> RowTexts(Cell cell)
		{
			switch (cell)
			{
				case TextCell text:
					return new[] { text.Text, text.Detail }.Where(t => !string.IsNullOrEmpty(t));
				case ViewCell viewCell:
					return Texts(viewCell.View);
			}
			return Enumerable.Empty<string>();
		}

		#endregion

		#region touches

		/// <summary>
		/// Taps a button, a tappable view or a list row.
		/// </summary>
		public void Tap(Item item)
		{
			Enabled(item);
			if (item.List != null)
				item.List.NotifyRowTapped(item.Row, (Cell)item.Element);
			else if (item.Element is Button button)
				button.SendClicked();
			else if (item.Element is View view && Tappable(view))
			{
				foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
					tap.SendTapped(view);
			}
			else
				throw new InvalidOperationException("nothing happens on a tap there");
		}

		/// <summary>
		/// Types the text into an entry (then Done), an editor or a search bar (then Search).
		/// </summary>
		public void Type(Item item, string text)
		{
			Enabled(item);
			switch (item.Element)
			{
				case Entry entry:
					entry.Text = text;
					entry.SendCompleted();
					break;
				case Editor editor:
					editor.Text = text;
					break;
				case SearchBar search:
					search.Text = text;
					search.OnSearchButtonPressed();
					break;
				default:
					throw new InvalidOperationException("that takes no typing");
			}
		}

		public void Toggle(Item item)
		{
			Enabled(item);
			var toggle = item.Element as Switch ?? throw new InvalidOperationException("that is no switch");
			toggle.IsToggled = !toggle.IsToggled;
		}

		public void Pick(Item item, string choice)
		{
			Enabled(item);
			var picker = item.Element as Picker ?? throw new InvalidOperationException("that is no picker");
			int index = picker.Items.IndexOf(choice);
			if (index < 0)
				throw new InvalidOperationException("choose one of: " + string.Join(", ", picker.Items));
			picker.SelectedIndex = index;
		}

		/// <summary>
		/// A disabled view takes no touch, nor does the screen behind an open alert or action sheet.
		/// </summary>
		void Enabled(Item item)
		{
			Uncovered();
			if (item.Element is VisualElement view && !view.IsEnabled)
				throw new InvalidOperationException("that is disabled");
		}

		void Uncovered()
		{
			if (dialogs.Count > 0)
				throw new InvalidOperationException("answer the open dialog first");
		}

		public void Toolbar(int number)
		{
			Uncovered();
			var items = ToolbarItems();
			if (number < 1 || number > items.Count)
				throw new InvalidOperationException("no such toolbar item");
			if (!items[number - 1].IsEnabled)
				throw new InvalidOperationException("that is disabled");
			((IMenuItemController)items[number - 1]).Activate();
		}

		/// <summary>
		/// The hardware back button.
		/// </summary>
		public void Back() => Activity.OnBackPressed();

		/// <summary>
		/// Opens or closes the side menu.
		/// </summary>
		public void Menu()
		{
			Uncovered();
			var flyout = Application.Current.MainPage as FlyoutPage ?? throw new InvalidOperationException("there is no side menu");
			flyout.IsPresented = !flyout.IsPresented;
		}

		/// <summary>
		/// Pulls the visible page's list down to refresh it.
		/// </summary>
		public void Refresh()
		{
			Uncovered();
			var list = Items().Select(i => i.List).FirstOrDefault(l => l != null && l.IsPullToRefreshEnabled) ?? throw new InvalidOperationException("nothing to refresh here");
			list.BeginRefresh();
		}

		/// <summary>
		/// Answers the waiting alert (its accept button gives true) or action sheet (the chosen button).
		/// </summary>
		public void Answer(string text)
		{
			if (dialogs.Count == 0)
				throw new InvalidOperationException("no dialog waits");
			var dialog = dialogs[dialogs.Count - 1];
			dialogs.RemoveAt(dialogs.Count - 1);
			if (dialog.Alert != null)
				dialog.Alert.SetResult(dialog.Alert.Accept != null && string.Equals(text, dialog.Alert.Accept, StringComparison.OrdinalIgnoreCase));
			else
				dialog.Sheet.SetResult(text);
		}

		/// <summary>
		/// Answers the waiting image or ringtone picker with a file, or the ringtone picker with its default ("default").
		/// </summary>
		public void File(string path)
		{
			var request = picker ?? throw new InvalidOperationException("no picker waits");
			var uri = path == "default" ? (Android.Net.Uri)request.intent.GetParcelableExtra(Android.Media.RingtoneManager.ExtraRingtoneDefaultUri) ?? throw new InvalidOperationException("that picker offers no default")
				: Android.Net.Uri.FromFile(new Java.IO.File(System.IO.Path.GetFullPath(path)));
			picker = null;
			var answer = new Intent { Data = uri };
			if (request.intent.Action == Android.Media.RingtoneManager.ActionRingtonePicker)
				answer.PutExtra(Android.Media.RingtoneManager.ExtraRingtonePickedUri, uri);
			request.activity.DispatchActivityResult(request.code, Result.Ok, answer);
		}

		#endregion
	}
}
