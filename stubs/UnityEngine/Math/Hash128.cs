// Stand-in for the Unity engine: Hash128 (128-bit value, 32 hex digits in byte order).
using System;
using System.Text;

namespace UnityEngine
{
    [Serializable]
    public struct Hash128 : IComparable<Hash128>, IEquatable<Hash128>
    {
        private uint m_u32_0;
        private uint m_u32_1;
        private uint m_u32_2;
        private uint m_u32_3;

        public Hash128(uint u32_0, uint u32_1, uint u32_2, uint u32_3)
        {
            m_u32_0 = u32_0;
            m_u32_1 = u32_1;
            m_u32_2 = u32_2;
            m_u32_3 = u32_3;
        }

        public bool isValid { get { return (m_u32_0 | m_u32_1 | m_u32_2 | m_u32_3) != 0u; } }

        private uint Word(int i)
        {
            switch (i)
            {
                case 0: return m_u32_0;
                case 1: return m_u32_1;
                case 2: return m_u32_2;
                default: return m_u32_3;
            }
        }

        public static Hash128 Parse(string hashString)
        {
            uint[] w = new uint[4];
            if (hashString != null)
            {
                for (int i = 0; i < 16 && 2 * i < hashString.Length; i++)
                {
                    int hi = HexDigit(hashString[2 * i]);
                    int lo = 2 * i + 1 < hashString.Length ? HexDigit(hashString[2 * i + 1]) : 0;
                    w[i / 4] |= (uint)((hi << 4) | lo) << (8 * (i % 4));
                }
            }
            return new Hash128(w[0], w[1], w[2], w[3]);
        }

        private static int HexDigit(char c)
        {
            if (c >= '0' && c <= '9')
            {
                return c - '0';
            }
            if (c >= 'a' && c <= 'f')
            {
                return c - 'a' + 10;
            }
            if (c >= 'A' && c <= 'F')
            {
                return c - 'A' + 10;
            }
            return 0;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(32);
            for (int i = 0; i < 16; i++)
            {
                sb.Append(((Word(i / 4) >> (8 * (i % 4))) & 0xFFu).ToString("x2"));
            }
            return sb.ToString();
        }

        public int CompareTo(Hash128 rhs)
        {
            for (int i = 0; i < 4; i++)
            {
                int c = Word(i).CompareTo(rhs.Word(i));
                if (c != 0)
                {
                    return c;
                }
            }
            return 0;
        }

        public static bool operator ==(Hash128 hash1, Hash128 hash2) { return hash1.Equals(hash2); }
        public static bool operator !=(Hash128 hash1, Hash128 hash2) { return !hash1.Equals(hash2); }
        public static bool operator <(Hash128 x, Hash128 y) { return x.CompareTo(y) < 0; }
        public static bool operator >(Hash128 x, Hash128 y) { return x.CompareTo(y) > 0; }

        public bool Equals(Hash128 obj)
        {
            return m_u32_0 == obj.m_u32_0 && m_u32_1 == obj.m_u32_1 && m_u32_2 == obj.m_u32_2 && m_u32_3 == obj.m_u32_3;
        }

        public override bool Equals(object obj)
        {
            return obj is Hash128 && Equals((Hash128)obj);
        }

        public override int GetHashCode()
        {
            return (int)(m_u32_0 ^ m_u32_1 ^ m_u32_2 ^ m_u32_3);
        }
    }
}
