/*
 * Reports a failed in-app store payment from a third-party module. It keeps the Order involved,
 * the module name, and an optional third-party code, message and cause. Users always see the same
 * localized payment-failed text. ToString writes the order as JSON and adds the optional parts
 * when present.
 */
using System;

namespace _Combo
{
    public class StoreError : ThirdPartyError
    {
        public Order Order { get; }
        public override String ModuleName { get; }
        public override int? ThirdPartyCode { get; }
        public override String ThirdPartyMessage { get; }
        public override Exception Cause { get; }
        /// <summary>
        /// Set from the constructor, where it defaults to true, and it can be changed afterwards.
        /// </summary>
        public override Boolean EnableTracking { get; set; }

        public StoreError(Order order, String moduleName, int? thirdPartyCode = null, String thirdPartyMessage = "", Exception cause = null, Boolean enableTracking = true)
        {
            this.Order = order;
            this.ModuleName = moduleName;
            this.ThirdPartyCode = thirdPartyCode;
            this.ThirdPartyMessage = thirdPartyMessage;
            this.Cause = cause;
            this.EnableTracking = enableTracking;
        }

        public override String GetMessage()
        {
            return _Core.I18n.T("iap_payment_failed");
        }

        public override String ToString()
        {
            // Order must be non-null here, since ToJson is called on it.
            var str = "StoreError" +
                      "\norder = '" + this.Order.ToJson() + "'" +
                      "\nmoduleName = '" + this.ModuleName + "'";
            if (this.ThirdPartyCode != null)
            {
                str += string.Format("\nthirdPartyCode = '{0}'", this.ThirdPartyCode);
            }
            if (!String.IsNullOrEmpty(this.ThirdPartyMessage))
            {
                str += "\nthirdPartyMessage = '" + this.ThirdPartyMessage + "'";
            }
            if (Cause != null)
            {
                str += string.Format("\ncause = {0}", Cause);
            }
            return str;
        }
    }
}
