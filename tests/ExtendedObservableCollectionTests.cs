using System.Collections.Generic;
using System.Collections.Specialized;
using MGSILauncher;
using Xunit;

namespace MGSILauncher.Tests
{
    public class ExtendedObservableCollectionTests
    {
        [Fact]
        public void ExecuteAppliesTheBatchWithOneReset()
        {
            var collection = new ExtendedObservableCollection<string>(new[] { "old" });
            var actions = new List<NotifyCollectionChangedAction>();
            collection.CollectionChanged += (s, e) => actions.Add(e.Action);

            collection.Execute(items =>
            {
                items.Clear();
                items.Add("a");
                items.Add("b");
            });

            Assert.Equal(new[] { "a", "b" }, collection);
            Assert.Equal(NotifyCollectionChangedAction.Reset, Assert.Single(actions));
        }
    }
}
