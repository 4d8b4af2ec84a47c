// The start: the app through the host stand-in, against the storage that SOLRABEX_STORAGE names
// (start.sh points it at Azurite), printing the main screen once the page has loaded.
using SolraBex.Host;

await StorageProvisioning.ProvisionAsync();
var host = await AppHost.StartAsync();
Console.Write(await host.PrintWhenSettledAsync(TimeSpan.FromSeconds(30)));
