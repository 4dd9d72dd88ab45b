using System;

namespace weldaVo.Work.FileUpload
{
    public static class Settings
    {
        /// <summary>
        /// Used when the option is missing from the server options.
        /// </summary>
        const int DEFAULT_SECURE_SEND_EXPIRATION_IN_DAYS = 7;

        /// <summary>
        /// Gets/sets the default value for the number of days after which secure send items will expire. 0 value implies no expiration.
        /// </summary>
        /// <remarks>
        /// reads the value for Outlook.SecureSend.DefaultExpirationInDays option from the DB.
        /// if the value is specified, it is returned.
        /// if undefined, the default value(i.e., DEFAULT_SECURE_SEND_EXPIRATION_IN_DAYS is returned.
        /// </remarks>
        public static int SecureSendDaysToExpire
        {
            get
            {
                Int32 iValue = weldaVo.iwObjects.WOptionsManager.GetOptionValueAsInt(weldaVo.iwObjects.WServerMgr.Instance.Options, "Outlook", "SecureSend.DefaultExpirationInDays", DEFAULT_SECURE_SEND_EXPIRATION_IN_DAYS);
                // Negative or zero option values are both treated as no expiration.
                if (iValue <= 0)
                {
                    return 0;                    
                }
                else
                {
                    return iValue;
                }
            }
        }

        /// <summary>
        /// Gets the default value for the Restrict Access option in Secure Send Extended toolbar. The default value is true.
        /// </summary>
        /// <remarks>
        /// reads the value from the option array at course. Outlook ->SecureSend.RestrictedAccessEnabledByDefault. 
        /// if not set defaults to true.        
        /// </remarks>
        public static bool SecureSendRestrictAccess
        {
            // When the option is not set, restricted access defaults to true.
            get { return weldaVo.iwObjects.WOptionsManager.GetOptionValueAsBoolean(weldaVo.iwObjects.WServerMgr.Instance.Options, "Outlook", "SecureSend.RestrictedAccessEnabledByDefault", true); }
        }
    }
}
