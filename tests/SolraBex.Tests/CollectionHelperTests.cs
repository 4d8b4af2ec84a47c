/*
 * Tests the collection helpers. Sort reorders an ObservableCollection in place using Move
 * notifications only. SortBy orders by a key in either direction, with an optional comparer.
 * DeepCopy keeps runtime types and shared references, drops ICommand properties, and returns null
 * for null input.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Input;
using RensaTix.Helpers;

namespace SolraBex.Tests
{
    public class CollectionHelperTests
    {
        [Fact]
        public void SortOrdersItemsWithDuplicatesByMovesAlone()
        {
            // The duplicate 0s and 1s check that items comparing equal still end up grouped in
            // order.
            var items = new ObservableCollection<int> { 1, 0, 1, 0, 2 };
            var changes = new List<NotifyCollectionChangedAction>();
            // Records the action of every notification raised while sorting.
            items.CollectionChanged += (s, e) => changes.Add(e.Action);

            items.Sort((a, b) => a.CompareTo(b));

            Assert.Equal(new[] { 0, 0, 1, 1, 2 }, items);
            // Each notification must be Move, so bound views see items move instead of a Reset,
            // Remove or Add.
            Assert.All(changes, c => Assert.Equal(NotifyCollectionChangedAction.Move, c));
        }

        [Fact]
        public void SortByOrdersByKeyEitherWay()
        {
            var words = new ObservableCollection<string> { "bb", "a", "ccc" };

            // Length descending gives ccc (3), bb (2), a (1).
            words.SortBy(w => w.Length, descending: true);
            Assert.Equal(new[] { "ccc", "bb", "a" }, words);
            // An ordinal comparison of the strings themselves, ascending by default, gives a, bb,
            // ccc.
            words.SortBy(w => w, comparer: StringComparer.Ordinal);
            Assert.Equal(new[] { "a", "bb", "ccc" }, words);
        }

        class Book { public string Title { get; set; } }
        class Novel : Book { public string Genre { get; set; } }
        /// <summary>
        /// Book and Same will point at one Novel through properties typed Book. The copy must keep
        /// that runtime type and keep the two properties on one object.
        /// </summary>
        class Shelf { public Book Book { get; set; } public Book Same { get; set; } public ICommand Open { get; set; } }

        [Fact]
        public void DeepCopyKeepsTypesAndSharedReferencesAndDropsCommands()
        {
            var novel = new Novel { Title = "Moon", Genre = "SF" };
            var shelf = new Shelf { Book = novel, Same = novel, Open = new Command(() => { }) };

            var copy = DeepCopyExtensionMethods.DeepCopy(shelf);

            Assert.NotSame(novel, copy.Book);
            Assert.Equal(("Moon", "SF"), (copy.Book.Title, Assert.IsType<Novel>(copy.Book).Genre));
            // Both properties in the copy point at one copied object, not two separate copies.
            Assert.Same(copy.Book, copy.Same);
            // The command property comes back null instead of being copied.
            Assert.Null(copy.Open);
            Assert.Null(DeepCopyExtensionMethods.DeepCopy<Shelf>(null));
        }
    }
}
