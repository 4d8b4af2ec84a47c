using SolraBex.Host;

namespace SolraBex.Tests
{
    /// <summary>
    /// The Azurite account that the README's test command starts, with its tables and containers.
    /// </summary>
    public class Storage
    {
        static readonly Lazy<Task> provisioned = new(StorageProvisioning.ProvisionAsync);

        public static Task ReadyAsync() => provisioned.Value;

        public static string NewGuid() => Guid.NewGuid().ToString().ToUpper();
    }
}
