namespace DravaRen.Data
{
    /// <summary>
    /// Named values of a DataItem.
    /// </summary>
    public class Properties
    {
        public Dictionary<string, object> properties { get; set; } = new Dictionary<string, object>();

        /// <summary>
        /// The value stored under key, or null when there is none.
        /// </summary>
        public object Get(string key)
        {
            return properties.TryGetValue(key, out var value) ? value : null;
        }

        public void Set<T>(string key, T value)
        {
            properties[key] = value;
        }
    }
}
