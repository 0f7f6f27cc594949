namespace java.util
{
    /// <summary>
    /// A 48-bit linear congruential generator: the same seed always gives the same sequence.
    /// </summary>
    public class Random
    {
        private const long MULTIPLIER = 0x5DEECE66DL;
        private const long MASK = (1L << 48) - 1;
        private long seed;

        public Random()
        {
            setSeed(System.DateTime.UtcNow.Ticks);
        }

        public Random(long seed)
        {
            setSeed(seed);
        }

        public void setSeed(long seed)
        {
            this.seed = (seed ^ MULTIPLIER) & MASK;
        }

        /// <summary>
        /// Steps the generator and returns its top bits; the low bits of an LCG repeat too soon.
        /// </summary>
        private int next(int bits)
        {
            seed = (seed * MULTIPLIER + 0xB) & MASK;
            return (int)(seed >> (48 - bits));
        }

        public int nextInt()
        {
            return next(32);
        }

        /// <summary>
        /// Uniform in [0, n). Draws that fall in the incomplete last block of 2^31 are rejected,
        /// so small values are not favoured.
        /// </summary>
        public int nextInt(int n)
        {
            if (n <= 0)
            {
                throw new System.ArgumentOutOfRangeException("n", "n must be positive");
            }
            if ((n & -n) == n)
            {
                return (int)((n * (long)next(31)) >> 31);
            }
            int bits, val;
            do
            {
                bits = next(31);
                val = bits % n;
            }
            while (bits - val + (n - 1) < 0);
            return val;
        }
    }
}
