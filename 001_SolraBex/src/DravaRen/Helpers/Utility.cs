namespace DravaRen.Helpers
{
    public static class Utility
    {
        /// <summary>
        /// A count as short display text: 999, 1.2K, 3.4M. A negative count gives null.
        /// </summary>
        public static string? FormattedCount(int count)
        {
            if (count < 0)
                return null;
            if (count < 1000)
                return count.ToString();
            if (count < 1000000)
                return $"{Math.Floor(count / 100.0) / 10:0.#}K";
            return $"{Math.Floor(count / 100000.0) / 10:0.#}M";
        }
    }
}
