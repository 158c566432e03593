/*
 * Provides navigation and tabbed containers that take their colors from Theme and pass theme
 * changes down to their pages. ExtendedNavigationPage colors its bar and background, forwards pop
 * events to BaseContentPage.OnPopped, and on ThemeChanged recolors itself and every IThemeable
 * page on its stack. MainExtendedNavigationPage adds toolbar entries that show a page by type,
 * either by popping back to an existing one or by pushing a new instance. ExtendedTabbedPage
 * exposes tab-change, pop-to-root and theme callbacks and forwards theme changes to its children.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using telvelio.Droid;
using NavigationPage = Xamarin.Forms.NavigationPage;
using Page = Xamarin.Forms.Page;
using TabbedPage = Xamarin.Forms.TabbedPage;

namespace telvelio
{
	class ExtendedNavigationPage : NavigationPage, IThemeable
	{
		public BaseContentPage RootPage { get; private set; }

		public static ExtendedNavigationPage Instance { get; private set; }

		public ExtendedNavigationPage(BaseContentPage page) : base(page)
		{
			this.Popped += PagePopped;
			RootPage = page;

			// On other platforms this constructor leaves the static Instance untouched.
			if (Device.OS == TargetPlatform.Windows)
				ExtendedNavigationPage.Instance = this;

			Xamarin.Forms.PlatformConfiguration.iOSSpecific.NavigationPage.EnableTranslucentNavigationBar(this.On<iOS>());
			UpdateColors();
		}

		void PagePopped(object sender, NavigationEventArgs e)
		{
			// Popped pages that are not BaseContentPage are ignored.
			if (e.Page is BaseContentPage page)
			{
				page.OnPopped();
			}
		}

		void UpdateColors()
		{
			this.BarBackgroundColor = Theme.NavigationColor;
			this.BarTextColor = Theme.BaseColor;
			this.BackgroundColor = Theme.BackgroundColor;
		}

		public bool SkipiOSInset = false;

		public virtual void ThemeChanged()
		{
			UpdateColors();

			for (int i = 0; i < this.Navigation.NavigationStack.Count; i++)
			{
				var item = this.Navigation.NavigationStack[i] as IThemeable;
				if (item != null)
					item.ThemeChanged();
			}
		}
	}

	class MainExtendedNavigationPage : ExtendedNavigationPage
	{
		public static MainExtendedNavigationPage Instance { get; private set; }

		public MainExtendedNavigationPage(BaseContentPage page) : base(page)
		{
			Instance = this;
		}

		public async Task ShowPage(Type pageType)
		{
			for (int i = 0; i < this.Navigation.NavigationStack.Count; i++)
			{
				var page = this.Navigation.NavigationStack[i];
				// The search starts at the root, so the lowest match wins. For example, with stack
				// [Root, A, B, C] and type A, the loop pops C, then B, and stops with A on top.
				if (page.GetType() == pageType)
				{
					while (this.Navigation.NavigationStack[this.Navigation.NavigationStack.Count - 1].GetType() != pageType)
						await this.Navigation.PopAsync();
					return;
				}
			}
			// Without a match, a new page is built through its parameterless constructor, and
			// Activator.CreateInstance throws for a type that lacks one.
			await this.Navigation.PushAsync((Page)Activator.CreateInstance(pageType));
		}

		List<Type> pageTypeList = new List<Type>();

		public void AddPage(string title, Type pageType)
		{
			this.ToolbarItems.Add(new ToolbarItem(Tr.Get(title), null, async () => await ShowPage(pageType),ToolbarItemOrder.Secondary, 0));
			pageTypeList.Add(pageType);
		}
	}

	class ExtendedTabbedPage : TabbedPage, IThemeable
	{
		public System.Action<ExtendedTabbedPage> TabChanged;

		public void OnTabChanged()
		{
			if (TabChanged != null)
				TabChanged(this);

		}

		public System.Action<ExtendedTabbedPage> PopToRoot;

		public void OnPopToRoot()
		{
			if (PopToRoot != null)
				PopToRoot(this);

		}
		public Action ThemeChangedAction;

		public ExtendedTabbedPage() : base()
		{
		}

		protected override bool OnBackButtonPressed()
		{
			var page = CurrentPage;
			// A single modal entry and only the root on the navigation stack count as the app's
			// root, so the Android task is moved to the back and true marks the press as handled.
			if (page.Navigation.ModalStack.Count == 1 && page.Navigation.NavigationStack.Count == 1)
			{
				MainActivity.Instance.MoveTaskToBack(true);
				return true;
			}
			return base.OnBackButtonPressed();
		}

		public void ThemeChanged()
		{
			// The callback runs before any child is re-themed.
			if (this.ThemeChangedAction != null)
				this.ThemeChangedAction();

			foreach (Page child in this.Children)
			{
				var item = child as IThemeable;
				if (item != null)
					item.ThemeChanged();
			}
		}
	}
}
