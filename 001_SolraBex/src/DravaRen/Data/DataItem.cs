namespace DravaRen.Data
{
    /// <summary>
    /// One node of a document tree: a named item with its properties and child items.
    /// </summary>
    public class DataItem
    {
        public string Guid { get; set; }
        public string Name { get; set; }
        public Properties Properties { get; set; } = new Properties();
        public List<DataItem> Items { get; set; } = new List<DataItem>();

        /// <summary>
        /// The first child with the given name, or null when there is none.
        /// </summary>
        public DataItem GetDataItemByName(string name)
        {
            return Items?.Find(s => s.Name == name);
        }
    }
}
