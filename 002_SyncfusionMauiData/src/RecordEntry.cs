namespace Syncfusion.Maui.Data
{
    /// <summary>
    /// An entry of a virtual records list that holds one data object.
    /// </summary>
    public class RecordEntry
    {
        /// <summary>
        /// Initiate a new instance of record entry.
        /// </summary>
        /// <param name="data">The data object of this entry</param>
        public RecordEntry(object data)
        {
            this.Data = data;
        }

        /// <summary>
        /// Gets the data object of this entry.
        /// </summary>
        public object Data { get; }
    }
}
