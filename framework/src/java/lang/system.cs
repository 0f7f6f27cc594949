/*
 * Milliseconds since the Unix epoch in UTC, as Java's currentTimeMillis returns.
 */
namespace java.lang
{
    public static class system
    {
        public static long currentTimeMillis()
        {
            return System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }
    }
}
