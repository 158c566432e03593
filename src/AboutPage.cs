/*
 * Builds the About screen as a stack of titled sections. The first section gets a centred logo and
 * a version line placed above its other content. Each section after it pairs a descriptive label
 * with one or more link buttons. Each section is opened with AddSection and closed with
 * EndSection, and its label and buttons are added between those two calls.
 */
using System;

using Xamarin.Forms;

namespace telvelio
{
    class AboutPage : StackPage
    {
        public AboutPage() : base("AboutPage", true)
        {
            // The fixed 220 by 70 request keeps the logo at a set size in the centre, whatever the
            // screen width.
            ExtendedImage logo = new ExtendedImage();
            logo.Source = ImageSource.FromFile("logo.png");
            logo.HorizontalOptions = LayoutOptions.Center;
            logo.WidthRequest = 220;
            logo.HeightRequest = 70;

            ExtendedLabel vesionLabel = new ExtendedLabel();
            // The version text is read from the running app instance each time the page is built.
            vesionLabel.Text = "Version: " + App.Instance.Version;
            vesionLabel.HorizontalTextAlignment = TextAlignment.Center;
            vesionLabel.TextColor = Theme.BaseColor;
            vesionLabel.FontSize = App.MicroTextSize;
            vesionLabel.HorizontalOptions = LayoutOptions.Center;

            StackPage.Section section = AddSection("AboutSection");
            // Each item is inserted at index 0, so they go in reverse order. After the four
            // inserts the top of the section reads spacer, logo, version label, spacer, followed
            // by whatever AddSection had already placed there.
            section.Layout.Children.Insert(0, new Spacer(15));
            section.Layout.Children.Insert(0, vesionLabel);
            section.Layout.Children.Insert(0, logo);
            section.Layout.Children.Insert(0, new Spacer(15));

            AddInfoLabel("About");
            AddLinkButton("AboutLink", "https://feedsite.example/");
            AddLinkButton("DevLink", "https://developer.example/");
            EndSection(section);

            section = AddSection("DesignerSection");
            AddInfoLabel("Designer");
            AddLinkButton("DesignerLink", "https://portfolio.example/designer/");
            EndSection(section);

            section = AddSection("FontAwesomeSection");
            AddInfoLabel("FontAwesome");
            AddLinkButton("FontAwesomeLink", "http://fontawesome.io");
            EndSection(section);

            section = AddSection("SourceSansSectin");
            AddInfoLabel("SourceSans");
            AddLinkButton("SourceSansLink", "https://github.com/adobe-fonts/source-sans-pro");
            EndSection(section);

            section = AddSection("WISection");
            AddInfoLabel("WI");
            AddLinkButton("WILink", "https://photos.example/photographer/");
            EndSection(section);

            // This last section has only link buttons and no info label.
            section = AddSection("MiscSection");
            AddLinkButton("Contact", "https://feedsite.example/contact");
            AddLinkButton("TermsOfUse", "https://feedsite.example/termsofuse");
            AddLinkButton("Privacy", "https://feedsite.example/privacy");
            EndSection(section);
        }
    }
}
