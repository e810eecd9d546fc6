/*
 * An observable collection that takes several items at once and tells its list once.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace Xamarin.Forms.Clinical6.Core.Helpers
{
    public class ObservableRangeCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// Items are added to the inner list, so no per-item events fire; afterwards Count, the
        /// indexer and one Reset are raised. ToList reads a lazy sequence once.
        /// </summary>
        public void AddRange(IEnumerable<T> items, NotifyCollectionChangedAction notificationMode = NotifyCollectionChangedAction.Add)
        {
            foreach (var item in items.ToList())
                Items.Add(item);
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public void ReplaceRange(IEnumerable<T> items)
        {
            // Copied before the clear, so a sequence drawn from this collection itself is not
            // emptied; the clear raises nothing, so the list sees only AddRange's single Reset.
            var list = items.ToList();
            Items.Clear();
            AddRange(list);
        }
    }
}
