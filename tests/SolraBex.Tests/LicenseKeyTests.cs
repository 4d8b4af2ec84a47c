using RensaTix.Helpers;

namespace SolraBex.Tests
{
    /// <summary>
    /// Refusals only: no key here is valid, and none is made.
    /// </summary>
    public class LicenseKeyTests
    {
        static readonly LicenseKeySeed Seed = new() { ProductId = "SolraBex", Region = "KR", CustomerSerialNo = "TEST-0001", ExpiresUtc = new DateTimeOffset(2030, 1, 1, 0, 0, 0, TimeSpan.Zero) };

        [Theory]
        [InlineData(" ", "empty key")]
        [InlineData("0000-UUUU", "Invalid Base32 char: U")]
        [InlineData("0000-0000", "invalid length")]
        [InlineData("00000-00000-00000-00000-00000-00000-0000", "unsupported version")]
        public void MalformedShortOrWrongVersionKeysAreRefused(string key, string error)
        {
            Assert.False(LicenseKeyUtility.TryValidate(key, Seed, "test-secret", out _, out var message));
            Assert.Equal(error, message);
        }

        [Fact]
        public void AKeyWithABadSignatureIsRefusedAfterItsExpiryIsRead()
        {
            // Version 1, expiry 0, a zero key hash and a zero tag, typed in groups with spaces.
            Assert.False(LicenseKeyUtility.TryValidate("04000 00000 00000 00000 00000 00000 0000", Seed, "test-secret", out var expires, out var message));
            Assert.Equal(("signature mismatch", DateTimeOffset.UnixEpoch), (message, expires));
        }
    }
}
