namespace TORDETOR
{
    //Default Security mappings for the profile object - are on the left and Iwobject security values and db values are on the right in comments
    //none 	//W
    //public 	// P
    //private 	// X
    //view 	// V
    //share 	//F
    //other	// E
    //inherit 	// I
    //deny 	//D

    public static class DefaultSecurityParser
    {
        /// <summary>
        /// Matching is exact and case-sensitive. The other mappings listed above, and any unknown
        /// value, give null.
        /// </summary>
        public static string ConvertToNVarChar(string sDefaultSecurityDBValue)
        {
            switch (sDefaultSecurityDBValue)
            {
                case "public":
                    return "P";

                case "private":
                    return "X";

                case "view":
                    return "V";

                case "inherit":
                    return "I";

                default:
                    return null;
            }
        }

        /// <summary>
        /// Inverse of ConvertToNVarChar over the same four values.
        /// </summary>
        public static string GetDefaultSecurityFromDbNVarChar(string sValue)
        {
            switch (sValue)
            {
                case "P":
                    return "public";

                case "V":
                    return "view";

                case "X":
                    return "private";

                case "I":
                    return "inherit";

                default:
                    return null;
            }
        }
    }
}
