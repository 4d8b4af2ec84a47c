using System.Collections;
using System.Collections.Generic;

namespace Syncfusion.Maui.Data
{
    /// <summary>
    /// A enumerator class implementation to enumerate record entries of virtual records list.
    /// </summary>
    public class VirtualRecordEntryEnumerator : IEnumerator<RecordEntry>
    {
        #region Fields

        private VirtualRecordsList recordsList;

        private bool isDisposed = false;

        #endregion

        #region Entries

        private RecordEntry next = null;

        private RecordEntry current = null;

        #endregion

        #region Constructor

        /// <summary>
        /// Initiate a new instance of virtual record entry enumerator.
        /// </summary>
        /// <param name="recordsList">Input parameter of recordsList</param>
        public VirtualRecordEntryEnumerator(VirtualRecordsList recordsList)
        {
            this.recordsList = recordsList;
            // An empty list leaves next null, so the first MoveNext returns false.
            if (this.recordsList.Count == 0)
                next = null;
            else
                next = this.recordsList[0];
        }

        #endregion

        #region IEnumerator Members

        /// <summary>
        /// Gets the current.
        /// </summary>
        /// <value>The current.</value>
        public RecordEntry Current
        {
            get { return this.current; }
        }

        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases all resources used by the <see cref="VirtualRecordEntryEnumerator"/> class
        /// </summary>
        /// <param name="isDisposing">If set to <c>true</c> is disposing.</param>
        protected virtual void Dispose(bool isDisposing)
        {
            // A second call does nothing.
            if (isDisposed)
                return;
            if (isDisposing)
            {
                // Clearing these means this enumerator no longer keeps the list and its entries
                // reachable.
                current = null;
                next = null;
                recordsList = null;
            }

            isDisposed = true;
        }

        #endregion

        #region IEnumerator Members

        /// <summary>
        /// Gets the current.
        /// </summary>
        /// <value>The current.</value>
        object IEnumerator.Current
        {
            get { return current; }
        }

        /// <summary>
        /// Moves the next.
        /// </summary>
        /// <returns>Returns the status of the moving next as boolean</returns>
        public bool MoveNext()
        {
            if (next == null)
                return false;
            // next is a one-step lookahead, so current takes it before the following entry is
            // fetched.
            current = next;
            next = this.GetNext(next);
            return true;
        }
        /// <summary>
        /// Resets this instance.
        /// </summary>
        public void Reset()
        {
            // Current stays null until MoveNext is called again.
            current = null;
            next = this.recordsList[0];
        }

        /// <summary>
        /// Gets the next.
        /// </summary>
        /// <param name="next">The next.</param>
        /// <returns>Returns the record entry that follows the given one</returns>
        private RecordEntry GetNext(RecordEntry next)
        {
            // An entry with no data ends the walk: returning null here makes the following
            // MoveNext return false.
            if (next.Data == null)
                return null;
            // The position is looked up again from the entry itself on every step, and the entry
            // after it is read at that index plus one; an entry found at 4 gives the entry at 5.
            int index = recordsList.IndexOfRecord(next);
            return recordsList[index + 1];
        }

        #endregion
    }
}
