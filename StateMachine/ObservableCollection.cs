using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace StateMachine
{
	// convenience class that wraps a TObject in order to denote
	//	how a .Net list changed when the CollectionChanged event handler fires
	/// <summary> This is a convenience class that wraps a TObject,
	///	to denote how a .Net Collection changed if the collection where an ObservableCollection
	/// </summary>
	public class CollectionChangedEventArgs<T> : System.EventArgs
	{
		#region Public Properties (2)

		public readonly List<T> NewItems = new List<T>();
		public readonly List<T> OldItems = new List<T>();

		#endregion Public Properties
	}

	// an implementation of a collection that is observable, meaning that
	//	it will fire an event with the previous state of the list (held in it's value)
	//	as well as the not-yet-committed updated list of items.
	//	if there is no need to observe the transitions in the collection
	//	then there is no need to use this class.
	/// <summary> This is a Collection definition, that can notify a listener which Objects changed.  In additions to Object inclusions, this collections supports
	///  object exclusions, so that both additions and removals can be notified with a single event.
	/// </summary>
	public class ObservableCollection<T> : Collection<T>
	{
		#region Public Events (1)

		public event System.EventHandler<CollectionChangedEventArgs<T>> CollectionChanged;

		#endregion Public Events

		#region Protected Methods (4)

		/// <summary>
		/// Handlers run after the item has been stored, so they see the updated collection.
		/// </summary>
		protected override void InsertItem(int index, T newItem)
		{
			base.InsertItem(index, newItem);
			if (CollectionChanged != null)
			{
				CollectionChangedEventArgs<T> ccEA = new CollectionChangedEventArgs<T>();
				ccEA.NewItems.Add(newItem);
				CollectionChanged(this, ccEA);
			}
		}

		/// <summary>
		/// The old item is read before replacement so it can be reported in OldItems alongside the
		/// new one.
		/// </summary>
		protected override void SetItem(int index, T newItem)
		{
			T oldItem = Items[index];
			base.SetItem(index, newItem);
			if (CollectionChanged != null)
			{
				CollectionChangedEventArgs<T> ccEA = new CollectionChangedEventArgs<T>();
				ccEA.OldItems.Add(oldItem);
				ccEA.NewItems.Add(newItem);
				CollectionChanged(this, ccEA);
			}
		}

		protected override void RemoveItem(int index)
		{
			T oldItem = Items[index];
			base.RemoveItem(index);
			if (CollectionChanged != null)
			{
				CollectionChangedEventArgs<T> ccEA = new CollectionChangedEventArgs<T>();
				ccEA.OldItems.Add(oldItem);
				CollectionChanged(this, ccEA);
			}
		}

		/// <summary>
		/// The items are copied before clearing, because base.ClearItems empties the list that
		/// OldItems is copied from. Clearing an empty collection still raises an event with no
		/// items.
		/// </summary>
		protected override void ClearItems()
		{
			if (CollectionChanged != null)
			{
				CollectionChangedEventArgs<T> ccEA = new CollectionChangedEventArgs<T>();
				ccEA.OldItems.AddRange(this.Items);
				base.ClearItems();
				CollectionChanged(this, ccEA);
			}
			else
			{
				base.ClearItems();
			}
		}

		#endregion Protected Methods
	}
}
