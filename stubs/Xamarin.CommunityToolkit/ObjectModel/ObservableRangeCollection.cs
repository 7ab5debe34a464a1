// Stands in for Xamarin.CommunityToolkit.ObjectModel.ObservableRangeCollection<T>.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace Xamarin.CommunityToolkit.ObjectModel
{
    public class ObservableRangeCollection<T> : ObservableCollection<T>
    {
        public ObservableRangeCollection()
        {
        }

        public ObservableRangeCollection(IEnumerable<T> collection)
            : base(collection)
        {
        }

        // Add mode raises one Add for all the new items; Reset mode raises one Reset.
        public void AddRange(IEnumerable<T> collection, NotifyCollectionChangedAction notificationMode = NotifyCollectionChangedAction.Add)
        {
            CheckReentrancy();
            var startIndex = Count;
            var added = collection.ToList();
            foreach (var item in added)
            {
                Items.Add(item);
            }
            // Every mode but Reset counts as Add here; the toolkit throws ArgumentException for
            // modes other than Add or Reset.
            if (notificationMode == NotifyCollectionChangedAction.Reset)
            {
                RaiseChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
            else if (added.Count > 0)
            {
                RaiseChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, added, startIndex));
            }
        }

        // Reset mode removes the items and raises one Reset; any other mode raises a Remove for each item.
        public void RemoveRange(IEnumerable<T> collection, NotifyCollectionChangedAction notificationMode = NotifyCollectionChangedAction.Reset)
        {
            var removing = collection.ToList();
            // Likewise, any mode but Reset counts as Remove; the toolkit throws for modes other
            // than Remove or Reset.
            if (notificationMode != NotifyCollectionChangedAction.Reset)
            {
                foreach (var item in removing)
                {
                    Remove(item);
                }
                return;
            }
            CheckReentrancy();
            var removed = false;
            foreach (var item in removing)
            {
                removed |= Items.Remove(item);
            }
            if (removed)
            {
                RaiseChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        void RaiseChanged(NotifyCollectionChangedEventArgs args)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(args);
        }
    }
}
