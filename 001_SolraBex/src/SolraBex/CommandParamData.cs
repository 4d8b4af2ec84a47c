/*
 * Property bag of an identifier, command parameter strings and an untyped payload, carried by
 * ViewActionMessage.
 */
namespace SolraBex
{
    public class CommandParamData
    {
        public string Guid { get; set; }
        public string CommandParam { get; set; }
        public string CommandSubParam { get; set; }
        public string CommandParamOption { get; set; }
        public object Data { get; set; }
    }
}
