// Stands in for the renderer base classes of Xamarin.Forms.Platform.Android that the app's renderers derive from,
// and ExportRendererAttribute that registers them: a renderer holds its element and a plain native control; nothing
// is drawn.
using System;
using System.ComponentModel;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Xamarin.Forms.Platform.Android
{
	/// <summary>
	/// Each renderer holds its Forms element and a plain native control. SetElement moves the
	/// PropertyChanged subscription from the old element to the new one and then calls
	/// OnElementChanged, where ViewRenderer makes the control once through CreateNativeControl
	/// before subclasses fill it. Nothing is measured or drawn.
	/// </summary>
	public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
	{
		public ElementChangedEventArgs(TElement oldElement, TElement newElement)
		{
			OldElement = oldElement;
			NewElement = newElement;
		}

		public TElement OldElement { get; }
		public TElement NewElement { get; }
	}

	/// <summary>
	/// A renderer as the platform creates it for a view whose type has one registered (ExportRenderer).
	/// </summary>
	public interface IVisualElementRenderer : IRegisterable
	{
		void SetElement(VisualElement element);
	}

	public abstract class VisualElementRenderer<TElement> : ViewGroup, IVisualElementRenderer where TElement : VisualElement
	{
		protected VisualElementRenderer() : base(Forms.Context)
		{
		}

		public TElement Element { get; private set; }

		/// <summary>
		/// Gives the renderer its element and follows the element's property changes.
		/// </summary>
		public void SetElement(TElement element)
		{
			TElement old = Element;
			if (old != null)
				old.PropertyChanged -= OnElementPropertyChanged;
			Element = element;
			if (element != null)
				element.PropertyChanged += OnElementPropertyChanged;
			OnElementChanged(new ElementChangedEventArgs<TElement>(old, element));
		}

		void IVisualElementRenderer.SetElement(VisualElement element) => SetElement((TElement)element);

		protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
		{
		}

		protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
		}
	}

	public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : global::Android.Views.View
	{
		public TNativeView Control { get; private set; }

		protected void SetNativeControl(TNativeView control)
		{
			Control = control;
			AddView(control);
		}

		/// <summary>
		/// Makes the native control when the renderer has none yet.
		/// </summary>
		protected abstract TNativeView CreateNativeControl();

		protected override void OnElementChanged(ElementChangedEventArgs<TView> e)
		{
			base.OnElementChanged(e);
			if (e.NewElement != null && Control == null)
				SetNativeControl(CreateNativeControl());
		}
	}

	public class FormsEditText : EditText
	{
		public FormsEditText(Context context) : base(context)
		{
		}
	}

	public class LabelRenderer : ViewRenderer<Label, TextView>
	{
		protected override TextView CreateNativeControl() => new TextView(Context);

		protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
		{
			base.OnElementChanged(e);
			// Only Text reaches the control here, while the library's LabelRenderer also carries
			// colour, font and other label properties.
			if (Element != null)
				Control.Text = Element.Text;
		}

		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);
			if (e.PropertyName == Label.TextProperty.PropertyName)
				Control.Text = Element.Text;
		}
	}

	public class EntryRenderer : ViewRenderer<Entry, FormsEditText>
	{
		/// <summary>
		/// Text is copied only when the control is made, while the library's EntryRenderer keeps
		/// following the entry's text.
		/// </summary>
		protected override FormsEditText CreateNativeControl() => new FormsEditText(Context) { Text = Element.Text };
	}

	public class EditorRenderer : ViewRenderer<Editor, FormsEditText>
	{
		protected override FormsEditText CreateNativeControl() => new FormsEditText(Context) { Text = Element.Text };
	}

	public class PickerRenderer : ViewRenderer<Picker, EditText>
	{
		protected override EditText CreateNativeControl() => new EditText(Context) { Text = Element.SelectedItem?.ToString() };
	}

	public class SearchBarRenderer : ViewRenderer<SearchBar, SearchView>
	{
		protected override SearchView CreateNativeControl() => new SearchView(Context);
	}

	public class ActivityIndicatorRenderer : ViewRenderer<ActivityIndicator, global::Android.Widget.ProgressBar>
	{
		protected override global::Android.Widget.ProgressBar CreateNativeControl() => new global::Android.Widget.ProgressBar(Context, null, global::Android.Resource.Attribute.ProgressBarStyleHorizontal);
	}

	public class ListViewRenderer : ViewRenderer<ListView, global::Android.Widget.ListView>
	{
		protected override global::Android.Widget.ListView CreateNativeControl() => new global::Android.Widget.ListView(Context);
	}

	public class WebViewRenderer : ViewRenderer<WebView, global::Android.Webkit.WebView>
	{
		protected override global::Android.Webkit.WebView CreateNativeControl() => new global::Android.Webkit.WebView(Context);
	}
}

namespace Xamarin.Forms
{
	/// <summary>
	/// Registers a renderer for a view type; Forms.Init registers those the assemblies carry.
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class ExportRendererAttribute : HandlerAttribute
	{
		public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
		{
		}
	}
}
