/*
 * Marks an operation the user cancelled: it shows localized cancellation text, is never tracked,
 * and prints as UserCancelled.
 */
using System;

namespace _Combo
{
    public class UserCancelled : BaseCause
    {
        public override String GetMessage()
        {
            return _Core.I18n.T("user_cancelled_error");
        }

        public override Boolean EnableTracking => false;

        public override String ToString()
        {
            return "UserCancelled";
        }
    }
}
