using System.Diagnostics;
using Newtonsoft.Json;

namespace DravaRen.Data
{
    /// <summary>
    /// JSON text of a DataItem tree. Dates are read back as the text they were written as.
    /// </summary>
    public static class JsonDataController
    {
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };

        public static string GetJSONStringFromData(DataItem data)
        {
            return JsonConvert.SerializeObject(data, settings);
        }

        /// <summary>
        /// The object read from json, or null when the text is not valid.
        /// </summary>
        public static T LoadDataFromJSON<T>(string json)
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(json, settings);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                return default;
            }
        }
    }
}
