using System;
using Xamarin.Forms;

namespace telvelio
{
    static class ViewExtensions
    {
        /// <summary>
        /// Runs action on obj and returns obj, so it can be set up inside an expression.
        /// </summary>
        public static T With<T>(this T obj, Action<T> action)
        {
            action(obj);
            return obj;
        }

        /// <summary>
        /// Requests a square of the given size.
        /// </summary>
        public static T SetSizeRequest<T>(this T view, double size) where T : VisualElement
        {
            view.WidthRequest = view.HeightRequest = size;
            return view;
        }
    }
}
