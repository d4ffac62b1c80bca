/*
 * Observable collection that re-raises each item's PropertyChanged through its own PropertyChanged
 * handler, so a listener sees edits inside items as well as adds and removals. It subscribes to
 * items as they arrive through OnCollectionChanged. It unsubscribes when they leave or when the
 * collection is cleared, and null items are skipped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace LostAlphaConfigurator.Collections {
	public class ItemsChangeObservableCollection<T> : ObservableCollection<T> where T : INotifyPropertyChanged {
		#region Public Fields

		/// <summary>
		/// A public delegate field, not an event: assigning it with = replaces every earlier
		/// handler.
		/// </summary>
		public EventHandler<PropertyChangedEventArgs> PropertyChanged;

		#endregion

		#region Public Constructors

		/// <summary>
		/// Nothing is subscribed here; items added later are hooked through OnCollectionChanged.
		/// </summary>
		public ItemsChangeObservableCollection() {
		}

		public ItemsChangeObservableCollection(List<T> p_list) : base(p_list ?? new List<T>()) {
			RegisterPropertyChanged(this);
		}

		#endregion

		#region Overrides

		protected override void ClearItems() {
			// Must run before base.ClearItems, because the Reset notification that it raises
			// carries no OldItems to unsubscribe from.
			UnRegisterPropertyChanged(this);
			base.ClearItems();
		}

		/// <summary>
		/// Move needs no change in subscriptions, and Reset is covered by ClearItems. Handlers are
		/// wired before base raises CollectionChanged.
		/// </summary>
		protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs p_e) {
			switch (p_e.Action) {
				case NotifyCollectionChangedAction.Add:
					RegisterPropertyChanged(p_e.NewItems);
					break;
				case NotifyCollectionChangedAction.Remove:
					UnRegisterPropertyChanged(p_e.OldItems);
					break;
				case NotifyCollectionChangedAction.Replace:
					UnRegisterPropertyChanged(p_e.OldItems);
					RegisterPropertyChanged(p_e.NewItems);
					break;
			}

			base.OnCollectionChanged(p_e);
		}

		#endregion

		#region Private Methods

		private void Item_PropertyChanged(object p_sender, PropertyChangedEventArgs p_e) {
			PropertyChanged?.Invoke(p_sender, p_e);
		}

		private void RegisterPropertyChanged(IEnumerable p_items) {
			foreach (INotifyPropertyChanged item in p_items) {
				if (item != null) {
					item.PropertyChanged += Item_PropertyChanged;
				}
			}
		}

		private void UnRegisterPropertyChanged(IEnumerable p_items) {
			foreach (INotifyPropertyChanged item in p_items) {
				if (item != null) {
					item.PropertyChanged -= Item_PropertyChanged;
				}
			}
		}

		#endregion
	}
}
