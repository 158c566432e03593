using Xamarin.Forms;

namespace telvelio
{
    /// <summary>
    /// A label drawn in the app's icon font; tfIconRenderer loads FontFamily + ".ttf".
    /// </summary>
    class tfIcon : Label
    {
        public const string Font = "tficons";

        public tfIcon()
        {
            FontFamily = Font;
        }

        public double Size
        {
            set { FontSize = value; }
        }
    }
}
