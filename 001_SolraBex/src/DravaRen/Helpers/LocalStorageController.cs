using DravaRen.Data;

namespace DravaRen.Helpers
{
    /// <summary>
    /// A DataItem tree kept as a JSON file in the app data folder.
    /// </summary>
    public class LocalStorageController
    {
        public static LocalStorageController Instance { get; } = new LocalStorageController();

        DataItem _filecontainer;

        string FilePath => Path.Combine(FileSystem.AppDataDirectory, "filecontainer.json");

        /// <summary>
        /// The root of the stored tree, read from the file on first use.
        /// </summary>
        public DataItem GetFileContainerDataItem()
        {
            if (_filecontainer == null)
            {
                if (File.Exists(FilePath))
                {
                    _filecontainer = JsonDataController.LoadDataFromJSON<DataItem>(File.ReadAllText(FilePath));
                }
                _filecontainer ??= new DataItem { Guid = Guid.NewGuid().ToString().ToUpper(), Name = "FileContainer" };
            }
            return _filecontainer;
        }

        /// <summary>
        /// The child of parent with the given name, added when there is none.
        /// </summary>
        public DataItem GetDataItem(DataItem parent, string name)
        {
            DataItem item = parent.GetDataItemByName(name);
            if (item == null)
            {
                item = new DataItem { Guid = Guid.NewGuid().ToString().ToUpper(), Name = name };
                parent.Items.Add(item);
            }
            return item;
        }

        public void SaveFileContainerDataItem()
        {
            File.WriteAllText(FilePath, JsonDataController.GetJSONStringFromData(GetFileContainerDataItem()));
        }
    }
}
