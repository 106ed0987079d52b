using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace MGSILauncher
{
    /// <summary>
    /// An ObservableCollection that can change many items at once and then tells its listeners once.
    /// </summary>
    public class ExtendedObservableCollection<T> : ObservableCollection<T>
    {
        public ExtendedObservableCollection() { }

        public ExtendedObservableCollection(IEnumerable<T> collection) : base(collection) { }

        /// <summary>
        /// Runs the action on the items, then raises a single Reset.
        /// </summary>
        public void Execute(Action<IList<T>> itemsAction)
        {
            itemsAction(Items);
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
