/*
 * Plain property bag of command strings plus an untyped data payload.
 */
namespace SolraBex
{
    public class MessageData
    {
        public string Command { get; set; }
        public string CommandOption { get; set; }

        public string CommandParam { get; set; }
        public object Data { get; set; }
    }
}
