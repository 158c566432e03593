/*
 * Builds the Windows menu, where each AddPage call adds a 48-high row with a fixed-size icon and a
 * label, and records the page type. Icons are kept in a list so ThemeChanged can recolour them.
 * AddPage calls ThemeChanged after each row, so every icon ends up in the theme's base colour
 * rather than the black it is created with.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.WindowsSpecific;

namespace telvelio
{
    class WindowsMenuPage : MenuPage
    {
        List<tfIcon> icons = new List<tfIcon>();

        public WindowsMenuPage(ExtendedMasterDetailPage master, ExtendedNavigationPage rootPage) : base(master, rootPage)
        {
        }

        public override void AddPage(Type pageType, string title, string icon, int iconSize)
        {
            var button = AddTextButton(null, async type =>
            {
                // Choosing the timeline while it is already the current page also scrolls it to
                // the top before ShowPage runs.
                if (App.Instance.CurrentPage.GetType() == typeof(TimeLinePage))
                    if (type == typeof(TimeLinePage))
                        TimeLinePage.Instance.ScrollToTop();
                await ShowPage(type);
            }, pageType);

            StackLayout.Padding = new Thickness(0, 20, 0, 0);

            var ticon = new tfIcon()
            {
                Text = icon,
            };

            // Icons sit in a 48-square box at font size 22, raised to 30 for the timeline and 24
            // for subscribed tickers.
            ticon.WidthRequest = ticon.HeightRequest = 48;
            ticon.FontSize = 22;

            if (pageType == typeof(TimeLinePage))
                ticon.FontSize += 8;
            else if(pageType == typeof(SubscribedTickersPage))
                ticon.FontSize += 2;

            ticon.VerticalOptions = LayoutOptions.Center;
            ticon.HorizontalOptions = LayoutOptions.Center;
            ticon.TextColor = Color.Black;
            icons.Add(ticon);

            button.Layout.ColumnDefinitions.Clear();

            // A 48-wide icon column matching the icon box, then a star column for the label.
            button.Layout.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(48) });
            button.Layout.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

            button.Layout.Children.Clear();
            button.Layout.Children.Add(ticon, left: 0, top: 0);
            button.Layout.Children.Add(button.Label, left: 1, top: 0);

            button.Layout.RowDefinitions[0].Height = new GridLength(48);
            button.Label.FontSize = App.TextButtonSize;
            button.Label.Text = Tr.Get(title);
            button.Label.TextColor = Theme.TextColor;

            button.Label.ThemeColor = ThemeColor.TextColor;
            button.Label.FontFamily = App.DefaultFont(FontAttributes.Bold);

            button.Label.VerticalOptions = LayoutOptions.Center;
            button.Label.VerticalTextAlignment = TextAlignment.Center;

            button.Ruler.Color = button.Ruler.BackgroundColor = Theme.RulerColor;
            button.Ruler.HeightRequest = App.RulerHeight;
            button.Ruler.IsVisible = false;

            AddSpacer(18);

            pageTypeList.Add(pageType);
            ThemeChanged();
        }

        public override void ThemeChanged()
        {
            // The base handler runs first, then each recorded icon takes the current base colour.
            base.ThemeChanged();

            foreach (var icon in icons)
                icon.TextColor = Theme.BaseColor;
        }
    }
}
