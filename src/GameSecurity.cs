/*
 * Wraps int, long and float values in structs that store them XORed with a per-value key and XOR
 * again on every read. The keys come from one shared xorshift generator. Assigning a plain value
 * through the implicit conversions builds a new struct with a new key, so each write changes both
 * stored fields.
 */
using System;

//========================================
// Values kept safe from memory editing: each one is stored XOR-masked with its own key,
// so the plain number never sits in memory. An unset value (key 0) reads 0.
//========================================
namespace GameSecurity
{
    // Hands out the masking keys; System.Random-free so the game's UnityEngine.Random stays untouched.
    internal static class SecurityKey
    {
        /// <summary>
        /// OR with 1 keeps the seed nonzero; a zero xorshift state would stay zero forever.
        /// </summary>
        private static uint _seed = (uint)Environment.TickCount | 1u;

        // xorshift32, never 0
        public static int Next()
        {
            // The shifts are on uint, so right shifts bring in zeros; the three steps carry any
            // nonzero state to another nonzero one.
            _seed ^= _seed << 13;
            _seed ^= _seed >> 17;
            _seed ^= _seed << 5;
            return (int)_seed;
        }

        public static long NextLong()
        {
            // The second draw is cast to uint so it fills only the low 32 bits; a negative int
            // would sign-extend and overwrite the high half with ones.
            return ((long)Next() << 32) ^ (uint)Next();
        }
    }

    //--------------------------------
    // int
    //--------------------------------
    public struct SInt32
    {
        private int _key;
        private int _masked;

        public SInt32(int value)
        {
            _key = SecurityKey.Next();
            // XOR with the same key twice restores the value: 100 with key 7 stores 99, and 99 ^ 7
            // gives 100.
            _masked = value ^ _key;
        }

        public int Value
        {
            get { return _masked ^ _key; }
        }

        public static implicit operator SInt32(int value)
        {
            return new SInt32(value);
        }

        public static implicit operator int(SInt32 v)
        {
            return v.Value;
        }

        public override string ToString()
        {
            return Value.ToString();
        }
    }

    //--------------------------------
    // long
    //--------------------------------
    public struct SInt64
    {
        private long _key;
        private long _masked;

        public SInt64(long value)
        {
            _key = SecurityKey.NextLong();
            _masked = value ^ _key;
        }

        public long Value
        {
            get { return _masked ^ _key; }
        }

        public static implicit operator SInt64(long value)
        {
            return new SInt64(value);
        }

        public static implicit operator long(SInt64 v)
        {
            return v.Value;
        }

        public override string ToString()
        {
            return Value.ToString();
        }
    }

    //--------------------------------
    // float (masked through its bits)
    //--------------------------------
    public struct SFloat
    {
        private int _key;
        private int _masked;

        public SFloat(float value)
        {
            _key = SecurityKey.Next();
            // The bit pattern is masked rather than the number, so every float, including NaN and
            // negative zero, comes back bit for bit.
            _masked = BitConverter.SingleToInt32Bits(value) ^ _key;
        }

        public float Value
        {
            get { return BitConverter.Int32BitsToSingle(_masked ^ _key); }
        }

        public static implicit operator SFloat(float value)
        {
            return new SFloat(value);
        }

        public static implicit operator float(SFloat v)
        {
            return v.Value;
        }
    }
}
