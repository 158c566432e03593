/*
 * Displays a token as six centered, double-size labels, each holding a consecutive six-character
 * slice, inside a single page section.
 */
using Xamarin.Forms;

namespace telvelio
{
    internal class ApiTokenViewPage : StackPage
    {
        public ApiTokenViewPage (string token) : base(nameof(ApiTokenViewPage), true)
        {
            AddSpacer();

            var section = AddSection("Section");
            AddLabel("Info");
            AddSpacer();
            for(int i = 0; i < 6; i++)
            {
                // Slice i starts at i * 6, so i = 2 covers characters 12 to 17; the token needs at
                // least 36 characters or Substring throws, and anything past 36 is not shown.
                AddPart(token.Substring(i * 6, 6));
            }

            EndSection(section);
        }

        void StyleEx(Label label)
        {
        }

        void AddPart(string part)
        {
            Label result = new ExtendedLabel();
            result.Text = part;
            result.TextColor = Theme.TextColor;
            result.FontFamily = App.DefaultFont(FontAttributes.Bold);
            result.FontSize = App.LargeTextSize * 2;
            // This font family replaces the bold default assigned above, so the label ends up in
            // the platform's monospaced face.
            result.FontFamily = Device.OnPlatform<string>("Menlo-Regular", "Droid Sans Mono", "Segoe WP");
            result.HorizontalOptions = LayoutOptions.Center;
            AddView(result);
        }
    }
}
