/*
 * Contract that turns a text prompt into an image result, defaulting to 1024x1024 standard
 * quality.
 */
using System.Threading.Tasks;

namespace RensaTix.Services
{
    public interface IAIImageGeneratorService
    {
        Task<AIImageResult> GenerateImageAsync(string prompt, string size = "1024x1024", string quality = "standard");
    }
}
