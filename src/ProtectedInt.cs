using System;

namespace Protection
{
    /// <summary>
    /// An int of the profile (currencies, counters). Converts to and from int implicitly.
    /// </summary>
    [Serializable]
    public struct ProtectedInt
    {
        private int value;

        public static implicit operator ProtectedInt(int value)
        {
            return new ProtectedInt { value = value };
        }

        public static implicit operator int(ProtectedInt protectedInt)
        {
            return protectedInt.value;
        }

        public override string ToString()
        {
            return value.ToString();
        }
    }
}
