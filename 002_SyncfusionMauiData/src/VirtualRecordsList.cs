using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Syncfusion.Maui.Data
{
    /// <summary>
    /// A list of record entries over a list of data objects, one entry for each object.
    /// </summary>
    public class VirtualRecordsList
    {
        private readonly List<RecordEntry> entries;

        /// <summary>
        /// Initiate a new instance of virtual records list.
        /// </summary>
        /// <param name="source">The data objects, in order</param>
        public VirtualRecordsList(IEnumerable source)
        {
            this.entries = source.Cast<object>().Select(data => new RecordEntry(data)).ToList();
        }

        /// <summary>
        /// Gets the number of entries.
        /// </summary>
        public int Count
        {
            get { return this.entries.Count; }
        }

        /// <summary>
        /// Gets the entry at the index, or null past the last entry.
        /// </summary>
        /// <param name="index">The index of the entry</param>
        public RecordEntry this[int index]
        {
            get { return index < this.entries.Count ? this.entries[index] : null; }
        }

        /// <summary>
        /// Gets the index of the given entry, or -1.
        /// </summary>
        /// <param name="record">The entry to look for</param>
        /// <returns>Returns the index of the entry</returns>
        public int IndexOfRecord(object record)
        {
            return this.entries.IndexOf(record as RecordEntry);
        }
    }
}
