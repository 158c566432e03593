/*
 * Builds the Android side menu: a header with a centred logo on the base colour, a 30-unit gap,
 * then a left-padded stack layout. AddPage then adds one icon-and-label row per page, with an
 * 18-unit spacer after each. Each row's tap hands its page type to ShowPage, and each added type
 * is also recorded in pageTypeList.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

namespace telvelio
{
    class AndroidMenuPage : MenuPage
    {
        public AndroidMenuPage(ExtendedMasterDetailPage master, ExtendedNavigationPage rootPage) : base(master, rootPage)
        {
            // The logo is fixed at 220 by 70 and centred inside a 180-high header, so the header
            // colour shows around it.
            var logo = new Image().With(i =>
            {
                i.Source = ImageSource.FromFile("logoinv.png");
                i.HorizontalOptions = LayoutOptions.Center;
                i.VerticalOptions = LayoutOptions.Center;
                i.WidthRequest = 220;
                i.HeightRequest = 70;
            });

            var logoView = new ContentView()
            {
                Padding = new Thickness(0, 0, 0, 0),
                HeightRequest = 180,
                BackgroundColor = Theme.BaseColor,
                Content = logo,
            };

            AddView(logoView);

            AddSpacer(30);

            var listLayout = AddStackLayout();
            listLayout.Padding = new Thickness(15, 0, 0, 0);
            listLayout.Spacing = 0;
        }

        public override void AddPage(Type pageType, string title, string icon, int iconSize)
        {
            // The callback receives a type and awaits ShowPage with it; the button is created
            // without text, and its grid is rebuilt below.
            var button = AddTextButton(null, async type =>
            {
                await ShowPage(type);
            }, pageType);

            var ticon = new tfIcon()
            {
                Text = icon,
            };
            ticon.WidthRequest = ticon.HeightRequest = 20;
            // The icon font is two points above the requested size, so an iconSize of 20 gives 22,
            // drawn in a fixed 20-by-20 box.
            ticon.FontSize = iconSize + 2;
            ticon.VerticalOptions = LayoutOptions.Center;
            ticon.HorizontalOptions = LayoutOptions.Center;
            ticon.TextColor = Theme.BaseColorDark;

            // Three columns replace the button's own: a 40-wide icon column, a 10-wide empty
            // gutter and a star column for the rest, which is why the label goes in column 2
            // rather than 1.
            button.Layout.ColumnDefinitions.Clear();
            button.Layout.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(40) });
            button.Layout.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(10) });
            button.Layout.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

            button.Layout.Children.Clear();
            button.Layout.Children.Add(ticon, left: 0, top: 0);
            button.Layout.Children.Add(button.Label, left: 2, top: 0);

            // Only row 0 is resized, to 36, so the button's grid must already have at least one
            // row definition.
            button.Layout.RowDefinitions[0].Height = new GridLength(36);
            button.Label.FontSize = App.TextButtonSize;
            button.Label.Text = Tr.Get(title);
            button.Label.TextColor = Theme.TextColor;

            button.Label.ThemeColor = ThemeColor.TextColor;
            button.Label.FontFamily = App.DefaultFont(FontAttributes.Bold);

            button.Label.VerticalOptions = LayoutOptions.Center;
            button.Label.VerticalTextAlignment = TextAlignment.Center;

            button.Ruler.Color = button.Ruler.BackgroundColor = Theme.RulerColor;
            button.Ruler.HeightRequest = App.RulerHeight;
            // The ruler is styled but kept hidden, so rows are separated only by the spacer that
            // follows.
            button.Ruler.IsVisible = false;

            AddSpacer(18);

            pageTypeList.Add(pageType);
        }
    }
}
