/*
 * Shows an RGB colour editor: a swatch framed by a black one-pixel border, three 0–255 sliders and
 * three numeric entries, all kept in step through the shared color field. Slider and entry
 * handlers each rebuild color from one changed channel plus the other two stored ones, then
 * repaint the swatch. Save hands the final color to the caller's callback and pops the page.
 */
using System;
using Xamarin.Forms;

namespace telvelio
{
	class ColorPickerPage : StackPage
	{
		/// <summary>
		/// Current colour; Xamarin.Forms channels are doubles in 0..1, so each handler divides the
		/// 0..255 control value by 255 before storing.
		/// </summary>
		Color color;
		Action<Color> colorAction;

		public ColorPickerPage(Color baseColor, Action<Color> colorAction) : base
		("ColorPickerPage",true)
		{
			this.colorAction = colorAction;
			color = baseColor;
			AddSpacer();
			var section = AddSection("ColorSection");
			var layout = new StackLayout() { 
			Spacing = 0,
			Padding = new Thickness(0d,0d,15d,0d)};
			SetCurrentLayout(layout);
			var frame =	AddContentView();
			frame.Padding = new Thickness(1);
			frame.BackgroundColor = Color.Black;
			var box = AddBox("color", color);
			box.HeightRequest = 80;
			EndSection(section);

			section = AddSection("SliderSection");
			layout = new StackLayout() { 
				Spacing = 0, 
				Padding = new Thickness(0d,0d,15d,0d)};
			SetCurrentLayout(layout);
			// Sliders start at 0 and get their real value only after creation; handlers are
			// attached later, so these initial assignments do not fire them.
			var sliderR = new Slider(0, 255, 0);
			AddView(sliderR);
			AddSpacer();
			// Channel 0.5 becomes slider 127.5, and the entry below then shows Math.Round(127.5) =
			// "128".
			sliderR.Value = color.R * 255;
			var sliderG = new Slider(0, 255, 0);
			AddView(sliderG);
			AddSpacer();
			sliderG.Value = color.G * 255;
			var sliderB = new Slider(0, 255, 0);
			AddView(sliderB);
			sliderB.Value = color.B * 255;
			EndSection(section);

			section = AddSection("EntrySection");
			layout = new StackLayout() {
				Orientation = StackOrientation.Horizontal,
				Padding = new Thickness(0d,0d,15d,0d),
			};
			// Entries are built after the sliders are set so their starting text matches the
			// slider positions.
			var entryR = new ExtendedEntry()
			{
				Text =Math.Round(sliderR.Value).ToString(),
				TextColor = Color.Red,
				Keyboard = Keyboard.Telephone,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			var entryG = new ExtendedEntry()
			{
				TextColor = Color.Green,
				Text =Math.Round(sliderG.Value).ToString(),
				Keyboard = Keyboard.Telephone,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			var entryB = new ExtendedEntry()
			{
				TextColor = Color.Blue,
				Text =Math.Round(sliderB.Value).ToString(),
				Keyboard = Keyboard.Telephone,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			sliderR.ValueChanged += (sender, e) =>
			{
				entryR.Text = Math.Round(e.NewValue).ToString();
				color = Color.FromRgb(e.NewValue / 255, color.G, color.B);
				box.Color = color;
			};
			sliderG.ValueChanged += (sender, e) =>
			{
				entryG.Text =Math.Round(e.NewValue).ToString();
				color = Color.FromRgb(color.R, e.NewValue / 255, color.B);
				box.Color = color;
			};
			sliderB.ValueChanged += (sender, e) =>
			{
				entryB.Text =Math.Round(e.NewValue).ToString();
				color = Color.FromRgb(color.R, color.G, e.NewValue / 255);
				box.Color = color;
			};
			// Text that does not parse or falls outside 0..255, such as "" or "300", is ignored
			// and leaves color unchanged.
			entryR.TextChanged += (sender, e) =>
			{
				int v=0;
				if(int.TryParse(e.NewTextValue,out v) && v>=0 && v<=255)
				{
					sliderR.Value = v;
					color = Color.FromRgb((double)v / 255, color.G, color.B);
					box.Color = color;
				}
			};
			entryG.TextChanged += (sender, e) =>
			{
				int v=0;
				if(int.TryParse(e.NewTextValue,out v) && v>=0 && v<=255)
				{
				sliderG.Value = v;
				color = Color.FromRgb(color.R, (double)v / 255, color.B);
				box.Color = color;
				}
			};
			entryB.TextChanged += (sender, e) =>
			{
				int v=0;
				if(int.TryParse(e.NewTextValue,out v) && v>=0 && v<=255)
				{
				sliderB.Value = v;
				color = Color.FromRgb(color.R, color.G, (double)v / 255);
				box.Color = color;
				}
			};
			layout.Children.Add(entryR);
			layout.Children.Add(entryG);
			layout.Children.Add(entryB);
			AddView(layout);
			EndSection(section);
			AddSubmitButton("Save", Save,false);
		}
		async System.Threading.Tasks.Task Save()
		{
			// A null callback is skipped, but the page is still popped.
			if(colorAction!=null)
				colorAction(color);
			await Navigation.PopAsync();
		}
	}
}
