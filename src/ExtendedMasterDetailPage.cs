/*
 * Hosts the menu and content pages, keeps the most recently built instance in a static property,
 * and handles back presses and theme changes. Back first closes an open menu. If the menu is
 * closed and the content is at its root, back sends the Android task to the background; otherwise
 * the base handling runs.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.WindowsSpecific;
using MasterDetailPage = Xamarin.Forms.MasterDetailPage;

namespace telvelio
{
    class ExtendedMasterDetailPage : MasterDetailPage, IThemeable
    {
        public static ExtendedMasterDetailPage Instance { get; private set; }

        public ExtendedMasterDetailPage()
        {
            // Each construction overwrites Instance, so it always refers to the latest page built.
            Instance = this;
            BackgroundColor = Theme.BaseColor;

            if (Device.Idiom != TargetIdiom.Phone)
                Xamarin.Forms.PlatformConfiguration.WindowsSpecific.MasterDetailPage.SetCollapseStyle(this, CollapseStyle.Partial);

            Xamarin.Forms.PlatformConfiguration.WindowsSpecific.Page.SetToolbarPlacement(this, ToolbarPlacement.Top);
            MasterBehavior = MasterBehavior.Popover;

        }

        protected override bool OnBackButtonPressed()
        {
            if (IsPresented)
            {
                IsPresented = false;
                return true;
            }
            else
            {
                var detail = Detail;
                // No modal pages and one page on the navigation stack means the content is at its
                // root, so the task is moved back rather than letting the press pass through.
                if (detail.Navigation.ModalStack.Count == 0 && detail.Navigation.NavigationStack.Count == 1)
                {
                    telvelio.Droid.MainActivity.Instance.MoveTaskToBack(true);
                    return true;
                }
            }

            return base.OnBackButtonPressed();
        }

        public void ThemeChanged()
        {
            (Detail as IThemeable).ThemeChanged();
            MenuPage.ThemeChanged();
            BackgroundColor = Theme.BaseColor;
        }

        public MenuPage MenuPage => Master as MenuPage;
    }
}
