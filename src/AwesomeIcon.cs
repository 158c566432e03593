using Xamarin.Forms;

namespace telvelio
{
    /// <summary>
    /// A label drawn in the Font Awesome icon font, whose code points start at U+F000.
    /// </summary>
    class AwesomeIcon : Label
    {
        public const string Font = "fontawesome-webfont.ttf#FontAwesome";

        public AwesomeIcon()
        {
            FontFamily = Font;
        }

        public double Size
        {
            set { FontSize = value; }
        }
    }
}
