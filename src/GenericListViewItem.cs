/*
 * Base for row items. Setting UpdateEvent raises PropertyChanged for "UpdateEvent", so a cell
 * bound to that path gets UpdateEventChanged. Item is left to subclasses.
 */
using System.ComponentModel;

namespace telvelio
{
	abstract class GenericListViewItem<I> : IGenericListViewItem<I>, INotifyPropertyChanged
	{
		IUpdateEvent _updateEvent;

		public abstract I Item { get; }

		protected GenericListViewItem()
		{
		}

		public IUpdateEvent UpdateEvent
		{
			get
			{
				return _updateEvent;
			}

			set
			{
				_updateEvent = value;
				OnPropertyChanged("UpdateEvent");
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged == null) {
				return;
			}

			PropertyChanged (this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
