namespace RensaTix.Helpers
{
    /// <summary>
    /// The fields a license key is bound to; LicenseKeyUtility hashes them before the key body.
    /// </summary>
    public class LicenseKeySeed
    {
        public string ProductId { get; set; }
        public string Region { get; set; }
        public string CustomerSerialNo { get; set; }
        public DateTimeOffset ExpiresUtc { get; set; }
    }
}
