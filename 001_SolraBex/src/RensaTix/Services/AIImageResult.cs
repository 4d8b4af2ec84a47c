namespace RensaTix.Services
{
    /// <summary>
    /// Status is "Success", "Error" or "Exception"; Error carries the failure text.
    /// </summary>
    public record AIImageResult(string Status, string? ImageUrl, string? LocalPath, string? Error = null, string? Prompt = null);
}
