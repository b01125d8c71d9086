/*
 * Comparison kinds for matching a field against a condition value, numbered 0 to 10 with no gaps.
 */
namespace WindowsService.Foundation.WfpInterop
{
    enum MatchType
    {
        Equal = 0,           // FWP_MATCH_EQUAL
        Greater = 1,         // FWP_MATCH_GREATER
        Less = 2,            // FWP_MATCH_LESS
        GreaterOrEqual = 3,  // FWP_MATCH_GREATER_OR_EQUAL
        LessOrEqual = 4,     // FWP_MATCH_LESS_OR_EQUAL
        Range = 5,           // FWP_MATCH_RANGE
        /// <summary>
        /// These three test bit-flag values for whether all, any or none of the given bits are set.
        /// </summary>
        AllFlags = 6,        // FWP_MATCH_FLAGS_ALL_SET
        AnyFlag = 7,         // FWP_MATCH_FLAGS_ANY_SET
        NoFlags = 8,          // FWP_MATCH_FLAGS_NONE_SET
        EqualCaseInsensitive = 9, // FWP_MATCH_EQUAL_CASE_INSENSITIVE
        NotEqual = 10 // FWP_MATCH_NOT_EQUAL
    };
}
