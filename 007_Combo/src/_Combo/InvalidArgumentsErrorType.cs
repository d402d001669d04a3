/*
 * Kinds of invalid-argument errors. Convert gives each its own code, except INVALID_ARGUMENTS (3),
 * which falls to the generic code.
 */
namespace _Combo
{
    public enum InvalidArgumentsErrorType
    {
        INVALID_SHORT_LINK = 0,
        INVALID_GAME_DATA = 1,
        INVALID_ANNOUNCEMENTS_URL = 2,
        INVALID_ARGUMENTS = 3,
        INVALID_COMPLAIN_URL = 4,
        INVALID_GIFT_CODE_URL = 5,
    }
}
