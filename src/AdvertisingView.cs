/*
 * A layout whose requested height equals the screen width, kept in CalculatedHeight for callers.
 */
using Xamarin.Forms;

namespace telvelio
{
	public class AdvertisingView : AbsoluteLayout
	{

		public AdvertisingView()
		{
            HeightRequest = CalculatedHeight = App.ScreenWidth;
        }



		public void Update()
		{
           

        }

        public double CalculatedHeight { get; private set; }
    }
}
