using ServiceStandIn;

namespace SolraBex.Tests
{
    /// <summary>
    /// The REST service stand-in, started once in this process on 127.0.0.1 on a free port.
    /// </summary>
    public static class Services
    {
        static readonly Lazy<Task<string>> started = new(async () => (await StandInServer.StartAsync()).Urls.First());

        public static Task<string> UrlAsync() => started.Value;
    }
}
