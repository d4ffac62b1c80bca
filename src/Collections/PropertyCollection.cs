/*
 * Applies filtering, grouping and sorting to the default WPF collection view of this collection,
 * the view shared by every binding that uses the collection directly.
 */
using LostAlphaConfigurator.Models.Properties;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Data;

namespace LostAlphaConfigurator.Collections {
	public class PropertyCollection : ItemsChangeObservableCollection<BaseProperty> {
		public PropertyCollection() {
		}

		public PropertyCollection(List<BaseProperty> p_list) : base(p_list) {
		}

		public void Filter(string p_text) {
			// Case-insensitive substring match on Name. An empty p_text matches every property,
			// and p_text must not be null because ToLower runs inside the filter.
			GetDefaultView().Filter = p_item => p_item is BaseProperty property && property.Name.ToLower().Contains(p_text.ToLower());
		}

		/// <summary>
		/// Adds rather than replaces, so call Reset first to avoid stacking descriptions; Reset
		/// leaves the filter in place.
		/// </summary>
		public void GroupBy(string p_name) {
			GetDefaultView().GroupDescriptions.Add(new PropertyGroupDescription(p_name));
		}

		public void Refresh() {
			GetDefaultView().Refresh();
		}

		public void SortBy(string p_name, ListSortDirection p_sortDirection) {
			GetDefaultView().SortDescriptions.Add(new SortDescription(p_name, p_sortDirection));
		}

		public void Reset() {
			GetDefaultView().GroupDescriptions.Clear();
			GetDefaultView().SortDescriptions.Clear();
		}

		private ICollectionView GetDefaultView() {
			return CollectionViewSource.GetDefaultView(this);
		}
	}
}
