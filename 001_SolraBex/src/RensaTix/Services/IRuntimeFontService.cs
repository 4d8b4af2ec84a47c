using System.Linq;
using System.Threading.Tasks;

namespace RensaTix.Services
{
    /// <summary>
    /// The alias may be null, and cancellation defaults to none.
    /// </summary>
    public interface IRuntimeFontService
    {
        /// Downloads from a SAS URL or regular URL and registers the font with the app.
        Task<string> DownloadAndRegisterAsync(
            string fontUrlOrBlobSas,
            string? alias = null,
            CancellationToken ct = default);
    }
}
