/*
 * Serves as the base for the side menu of a master-detail layout, whose entries navigate the
 * detail navigation page. ShowPage closes the menu and shows an alert instead of navigating until
 * the settings report the app ready. Otherwise it pops back to an existing page of the requested
 * type or pushes a new one. Subclasses decide how entries are added.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace telvelio
{
	abstract  class MenuPage : StackPage
	{
		protected List<Type> pageTypeList = new List<Type>();
		protected ExtendedMasterDetailPage masterDetail;
		protected ExtendedNavigationPage rootPage;

		public MenuPage(ExtendedMasterDetailPage master, ExtendedNavigationPage rootPage) : base("MenuPage")
		{
			masterDetail = master;
			this.rootPage = rootPage;
			// Automatic padding is off and both paddings are zeroed so the menu fills the panel
			// edge to edge.
			this.DisableAutoPadding = true;

			this.Padding = new Thickness(0, 0, 0, 0);
			StackLayout.Padding = new Thickness(0, 0, 0, 0);
			this.BackgroundColor = Theme.NavigationColor;
		}

		public abstract void AddPage(Type pageType, string title, string icon, int iconSize);

		public async Task ShowPage(Type pageType)
		{
			if (masterDetail.IsPresented)
			{
				masterDetail.IsPresented = false;
			}
			// The menu is closed before this check, so it closes even when navigation is refused.
			if (!CoreInfo.Settings.AppReady)
			{
				Alert("Finish");
				return;

			}
			for (int i = 0; i < this.rootPage.Navigation.NavigationStack.Count; i++)
			{
				var page = this.rootPage.Navigation.NavigationStack[i];
				// Matching starts at the root, so if the type appears twice, pages are popped down
				// to the lower one.
				if (page.GetType() == pageType)
				{
					while (this.rootPage.Navigation.NavigationStack[this.rootPage.Navigation.NavigationStack.Count - 1].GetType() != pageType)
						await this.rootPage.Navigation.PopAsync();
					return;
				}
			}
			await this.rootPage.Navigation.PushAsync((Page)Activator.CreateInstance(pageType));
		}


		public override void ThemeChanged()
		{
			base.ThemeChanged();
			this.BackgroundColor = Theme.NavigationColor;
		}
	}
}
