/*
 * Checks the enumerator over a virtual records list: entries in order with repeated values kept,
 * nothing from an empty list, a fresh start after Reset, and no data after Dispose. Walk collects
 * the Data of each entry and caps the count so a walk that never ends still returns.
 */
using Syncfusion.Maui.Data;

namespace SolraBex.Tests;

public class RecordEnumeratorTests
{
    // Walks at most max entries, so a walk that never ends still fails.
    static List<object> Walk(VirtualRecordEntryEnumerator e, int max = 20)
    {
        var seen = new List<object>();
        // The count check runs first, so once max entries are collected MoveNext is not called
        // again.
        while (seen.Count < max && e.MoveNext())
            seen.Add(e.Current.Data);
        return seen;
    }

    [Fact]
    public void Enumerating_gives_every_entry_in_order()
    {
        var data = new object[] { "a", "b", "c" };
        Assert.Equal(data, Walk(new VirtualRecordEntryEnumerator(new VirtualRecordsList(data))));
    }

    [Fact]
    public void Data_that_repeats_is_enumerated_once_each()
    {
        var data = new object[] { "a", "b", "a", "c" };
        // "a" appears twice and each copy must come back in its own place, four entries in all.
        Assert.Equal(data, Walk(new VirtualRecordEntryEnumerator(new VirtualRecordsList(data))));
    }

    [Fact]
    public void An_empty_list_gives_none()
    {
        var e = new VirtualRecordEntryEnumerator(new VirtualRecordsList(new object[0]));
        Assert.False(e.MoveNext());
        // Current is null both before any entry and after a MoveNext that found none.
        Assert.Null(e.Current);
        e.Reset();
        Assert.False(e.MoveNext());
    }

    [Fact]
    public void Reset_starts_again()
    {
        var data = new object[] { 1, 2, 3 };
        var e = new VirtualRecordEntryEnumerator(new VirtualRecordsList(data));
        e.MoveNext();
        e.MoveNext();
        e.Reset();
        // Reset clears Current to null, and the walk then starts again from 1.
        Assert.Null(e.Current);
        Assert.Equal(data, Walk(e));
    }

    [Fact]
    public void A_disposed_enumerator_holds_nothing()
    {
        var e = new VirtualRecordEntryEnumerator(new VirtualRecordsList(new object[] { "a", "b" }));
        e.MoveNext();
        e.Dispose();
        // After Dispose, Current is null and MoveNext finds nothing, even though "b" was never
        // reached.
        Assert.Null(e.Current);
        Assert.False(e.MoveNext());
    }
}
