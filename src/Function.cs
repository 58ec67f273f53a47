/*
 * Holds the shared pieces of a small script engine: a record for a registered script function with
 * its callback delegate, helpers that pack two 16-bit halves into one 32-bit word, a string hash
 * the lexer uses for keyword lookup, two negative sentinel codes, and overridable character input
 * and line output hooks.
 */
namespace BrasaTor
{
    public class Function
    {
        public const uint MAX_FUNCS = 65536;
        public string name;
        public int type;
        public int lparams;
        public PARAM_LIMIT limittype;
        public int calllabel;
        public FUNC address;
        public object user;
        public int vars;
        public bool baked;

        public delegate int FUNC(State s, int i, object obj);

        /// <summary>
        /// Each half is masked to 16 bits before packing, so extra high bits are dropped; for
        /// example MakeWord(0x12345, 0x2) gives 0x00022345.
        /// </summary>
        public static uint MakeWord(uint low, uint high) { return (low & 0xffff) | ((high & 0xffff) << 16); }

        public static uint HighWord(uint word) { return (word & 0xffff0000) >> 16; }

        public static uint LowWord(uint word) { return word & 0x0000ffff; }
    };

    public class Globals
    {
        /// <summary>
        /// Both sentinels are negative, so they cannot clash with any character code that ReadChar
        /// returns.
        /// </summary>
        public const int ENDOFSCRIPT = -1;
        public const int UNKNOWN = -2;

        /* an (almost) perfect hashing function, see Dr. Dobbs, Sept '97, pp. 107-109 */
        public static int Hash(string key)
        {
            int len = key.Length;
            int hash = 0, i;

            // loop over the key, building the hashcode
            for (i = 0; i < len; ++i)
            {
                hash += key[i];
                // Arithmetic on int wraps on overflow, and >> is an arithmetic shift, so the sign
                // bit spreads back into the low bits.
                hash += (hash << 10);
                hash ^= (hash >> 6);
            }

            hash += (hash << 3);
            hash ^= (hash >> 11);
            hash += (hash << 15);

            return (hash ^ 0x1337);
        }
    };

    public class Inputter
    {
        public virtual int ReadChar() { return 0; }
    };

    public class Outputter
    {
        public virtual int Write(string line) { return 0; }
    };
}
