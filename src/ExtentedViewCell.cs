/*
 * Defines list cells for a Xamarin.Forms list. GenericViewCell binds its Item and UpdateEvent
 * properties to the "Item" and "UpdateEvent" properties of the cell's binding context. When either
 * bound value changes to something non-null, a property-changed callback passes it on: the item
 * goes to the abstract ItemChanged, which subclasses use to fill the cell, and the event goes to
 * the virtual UpdateEventChanged, which does nothing by default.
 */
using System;
using System.Linq.Expressions;
using Xamarin.Forms;

namespace telvelio
{
	class ExtendedViewCell : ViewCell
	{
		public Action ResetCell;
	}

	abstract class GenericViewCell<I> : ExtendedViewCell
		where I : IGenericListViewItem<I>
	{
		public static readonly BindableProperty ItemProperty =
			BindableProperty.Create(
			"I",
			typeof(I),
			typeof(GenericViewCell<I>),
			default(I),
			BindingMode.OneWay,
			null,
			(bindable, oldValue, newValue) =>
			{
				// A null value is ignored, so ItemChanged is never called with null and the cell
				// keeps the content it last showed.
				if (newValue == null) {
					return;
				}
				((GenericViewCell<I>)bindable).ItemChanged((I)newValue);
			});

		public static readonly BindableProperty UpdateEventProperty =
			BindableProperty.Create(
			"IUpdateEvent",
			typeof(IUpdateEvent),
			typeof(GenericViewCell<I>),
			default(I),
			BindingMode.OneWay,
			null,
			(bindable, oldValue, newValue) =>
			{
				if (newValue == null) {
					return;
				}
				((GenericViewCell<I>)bindable).UpdateEventChanged((IUpdateEvent)newValue);
			});

		public GenericViewCell() : base()
		{
			// The paths are resolved against the binding context, so a GenericListViewItem row
			// provides both values.
			SetBinding(ItemProperty, new Binding("Item"));
			SetBinding(UpdateEventProperty, new Binding("UpdateEvent"));
		}

		public I Item {
			get {
				return (I)GetValue(ItemProperty);
			}
			set {
				SetValue(ItemProperty, value);
			}
		}

		public IUpdateEvent UpdateEvent
		{
			get
			{
				return (IUpdateEvent)GetValue(UpdateEventProperty);
			}
			set
			{
				SetValue(UpdateEventProperty, value);
			}
		}

		protected abstract void ItemChanged(I item);

		protected virtual void UpdateEventChanged(IUpdateEvent e)
		{
		}
	}
}
