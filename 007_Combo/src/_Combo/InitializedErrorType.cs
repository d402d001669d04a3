/*
 * Initialization error codes numbered 2001 to 2003; none is 0, so a default value matches no
 * member.
 */
namespace _Combo
{
	public enum InitializedErrorType
	{
        CONFIGURATION_FILE_NOT_EXIST = 2001,
        LOAD_CONFIGURATION_FILE_ERROR = 2002,
        INIT_FAILED = 2003
    }

}
