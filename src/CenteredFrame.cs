/*
 * Shows a shadowed frame with one large white label in the middle of a given AbsoluteLayout. The
 * constructor builds the frame and label and sets its layout bounds but does not attach it;
 * ShowCenteredFrame later adds it to or removes it from that layout's children and records the
 * requested state in IsShown.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;

namespace telvelio
{
    /// <summary>
    /// Centered Frame
    /// </summary>
    class CenteredFrame : Frame
    {
        /// <summary>
        /// Erstellt neue Instanz der Klasse <see cref="CenteredFrame"/> 
        /// </summary>
        public CenteredFrame(AbsoluteLayout absolut, string text)
        {
            this.layout = absolut;
            HasShadow = true;
            this.HorizontalOptions = LayoutOptions.Center;
            this.VerticalOptions = LayoutOptions.CenterAndExpand;
            this.BackgroundColor = Theme.BaseColor;
            // Starts false because the constructor never adds the frame to the layout; only
            // ShowCenteredFrame(true) puts it on screen.
            this.IsShown = false;
            Padding = new Thickness(10);

            Label label = new ExtendedLabel
            {
                Text = text,
                TextColor = Color.White,
                FontSize = App.LargeTextSize,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontFamily = App.DefaultFont()
            };

            this.Label = label;
            Content = label;

            AbsoluteLayout.SetLayoutFlags(this, AbsoluteLayoutFlags.PositionProportional);
            // With PositionProportional, 0.5,0.5 centers the frame in the layout, and AutoSize
            // lets its size follow the label plus the 10-unit padding.
            AbsoluteLayout.SetLayoutBounds(this, new Rectangle(0.5,0.5,AbsoluteLayout.AutoSize,AbsoluteLayout.AutoSize));

          

        }

        public Label Label { get; private set; }

        public bool IsShown { get; private set; }


        /// <summary>
        /// Adds the frame to the layout, or removes it when visible is false.
        /// </summary>
        /// <param name="visible">if set to <c>true</c> [visible].</param>
        public void ShowCenteredFrame (bool visible = true)
        {
            IsShown = visible;

            if (visible)
            {
                layout.Children.Add(this);
            }
            else

            {
                layout.Children.Remove(this);
            }
        }


        AbsoluteLayout layout;


    }
}
