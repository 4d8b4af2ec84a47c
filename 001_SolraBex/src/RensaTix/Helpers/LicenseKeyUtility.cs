/*
 * Checks a license key string. It strips hyphens and spaces and decodes the text as Crockford
 * Base32 into bytes laid out as a version byte, a 4-byte expiry in Unix seconds, an 8-byte hash
 * and a trailing tag. It then recomputes an HMAC-SHA256 over the seed's fields followed by the 13
 * header bytes. The key passes only when the digest, cut to the tag's length, equals the tag. The
 * nested Base32Crockford class converts between bytes and the 32-symbol text, and ToGroups splits
 * a string into hyphen-separated groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace RensaTix.Helpers
{
    public static class LicenseKeyUtility
    {
        /// <summary>
        /// expiresUtc is filled in before the signature is checked, so a caller can read it even
        /// when false comes back. Any exception thrown here is turned into false, with its message
        /// as the error.
        /// </summary>
        public static bool TryValidate(string licenseKey, LicenseKeySeed seed, string secret, out DateTimeOffset expiresUtc, out string error)
        {
            expiresUtc = default;
            error = null;
            try
            {
                if (string.IsNullOrWhiteSpace(licenseKey)) { error = "empty key"; return false; }

                // 하이픈/공백 제거 + Base32 디코드
                var raw = Base32Crockford.Decode(licenseKey.Replace("-", "", StringComparison.Ordinal).Replace(" ", "", StringComparison.Ordinal).Trim());

                // 최소 길이: 1 + 4 + 8 + 8(tag 기준 8~12 권장)
                if (raw.Length < 1 + 4 + 8 + 8) { error = "invalid length"; return false; }

                // Read cursor into raw; each field advances it by the field's size.
                int p = 0;

                // 1) version
                byte version = raw[p++];
                if (version != 1) { error = "unsupported version"; return false; }

                // 2) expiresUtcSec
                int expSec = BitConverter.ToInt32(raw, p); p += 4;
                expiresUtc = DateTimeOffset.FromUnixTimeSeconds(expSec);

                // 3) keyHash64
                byte[] keyHash = raw.AsSpan(p, 8).ToArray(); p += 8;

                // 4) serverTag (나머지 전부)
                byte[] tag = raw.AsSpan(p).ToArray();

                // 본문/서명 분리
                // signed = version + expires + keyHash
                // 전체 길이에 맞춰 서명 바이트 수를 결정
                // raw = [1 version][4 exp][8 keyHash][tag]
                var signed = new byte[1 + 4 + 8];
                // Rebuilds the 13 signed bytes from the parsed values; with the same byte order
                // this equals raw[0..13].
                signed[0] = version;
                BitConverter.TryWriteBytes(signed.AsSpan(1, 4), expSec);
                Buffer.BlockCopy(keyHash, 0, signed, 5, 8);

                // The tag's own length decides how much of the 32-byte digest is compared. A tag
                // longer than 32 bytes gets a 32-byte expected value, and FixedTimeEquals returns
                // false when the lengths differ.
                int cutLen = tag.Length;

                // HMAC-SHA256(seed-physical-fields || signed)
                var physical = $"{seed.ProductId}|{seed.Region}|{seed.CustomerSerialNo}|{seed.ExpiresUtc:O}";
                // The seed string carries its own ExpiresUtc in round-trip "O" format, separate
                // from the expiry read out of the key.
                var seedBytes = Encoding.UTF8.GetBytes(physical);

                using var h = new HMACSHA256(Encoding.UTF8.GetBytes(secret));
                // The seed bytes go in first and the signed bytes last, so the MAC covers
                // seedBytes followed by signed; changing the order changes every tag.
                h.TransformBlock(seedBytes, 0, seedBytes.Length, null, 0);
                h.TransformFinalBlock(signed, 0, signed.Length);
                var full = h.Hash;
                var expected = full.Take(cutLen).ToArray();

                // 7) 서버가 기대하는 서명 vs 클라가 받은 서명 tag 비교
                if (!CryptographicOperations.FixedTimeEquals(tag, expected))
                {
                    error = "signature mismatch";
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }
        // 하이픈 그룹핑
        private static string ToGroups(string s, int groupSize)
        {
            // The group count rounds up, so a 10-character string with size 4 gives
            // "AAAA-BBBB-CC".
            var parts = Enumerable.Range(0, (s.Length + groupSize - 1) / groupSize)
                                  .Select(i => s.Substring(i * groupSize, Math.Min(groupSize, s.Length - i * groupSize)));
            return string.Join("-", parts);
        }

        private static class Base32Crockford
        {
            /// <summary>
            /// A character's position in this string is its 5-bit value: 0-9, then letters without
            /// I, L, O and U.
            /// </summary>
            const string Alphabet = "0123456789ABCDEFGHJKMNPQRSTVWXYZ";

            /// <summary>
            /// Bits are taken 5 at a time from the top, and the leftover bits are padded with zeros
            /// on the right. For example, the single byte 0xFF gives 11111 → 'Z', then 111 shifted
            /// to 11100 = 28 → 'W', so the output is "ZW".
            /// </summary>
            public static string Encode(ReadOnlySpan<byte> data)
            {
                if (data.Length == 0) return string.Empty;
                // 5비트 단위 인코딩(간단 구현)
                var sb = new StringBuilder((int)Math.Ceiling(data.Length / 5.0) * 8);
                int buffer = 0;
                int bitsLeft = 0;
                foreach (var b in data)
                {
                    buffer = (buffer << 8) | b;
                    bitsLeft += 8;
                    while (bitsLeft >= 5)
                    {
                        int index = (buffer >> (bitsLeft - 5)) & 31;
                        bitsLeft -= 5;
                        sb.Append(Alphabet[index]);
                    }
                }
                if (bitsLeft > 0)
                {
                    int index = (buffer << (5 - bitsLeft)) & 31;
                    sb.Append(Alphabet[index]);
                }
                return sb.ToString();
            }

            public static byte[] Decode(string text)
            {
                if (string.IsNullOrWhiteSpace(text)) return Array.Empty<byte>();
                int buffer = 0, bitsLeft = 0;
                var outBytes = new List<byte>(text.Length * 5 / 8);

                foreach (var cRaw in text.ToUpperInvariant())
                {
                    var c = cRaw;
                    if (c == 'O') c = '0'; // Crockford: O -> 0
                    if (c == 'I' || c == 'L') c = '1'; // Crockford: I/L -> 1
                    int val = Alphabet.IndexOf(c);
                    if (val < 0) throw new FormatException($"Invalid Base32 char: {cRaw}");

                    buffer = (buffer << 5) | val;
                    bitsLeft += 5;
                    if (bitsLeft >= 8)
                    {
                        outBytes.Add((byte)((buffer >> (bitsLeft - 8)) & 0xFF));
                        bitsLeft -= 8;
                    }
                }
                return outBytes.ToArray();
            }
        }
    }
}
