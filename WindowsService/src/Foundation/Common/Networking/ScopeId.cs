/*
 * Splits a scope id: the low 28 bits give Zone and the top 4 bits give Level, so 0x20000005 yields
 * zone 5, level 2.
 */
namespace WindowsService.Foundation.Common.Networking
{
    // https://docs.microsoft.com/en-us/windows/win32/winsock/ip-unicast-scope-interface-index-2
    internal sealed class ScopeId
    {
        internal ScopeId(uint value)
        {
            // Values of 0x80000000 or more become negative after the cast to int.
            Value = (int)value;
            Zone = (int)(value & 0x0FFFFFFF);
            Level = (ScopeLevel)((value >> 28) & 0x0F);
        }


        internal int Value { get; }


        internal int Zone { get; }


        internal ScopeLevel Level { get; }
    }
}
