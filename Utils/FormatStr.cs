/*
 * Turns a whole number stored in tenths into decimal text by dividing by 10.
 */
using System;

namespace Utils
{
    ///////////////////////////////////////////////////////////////////////////////////////////////////////
    public static class FormatStr
    {
        ///////////////////////////////////////////////////////////////////////////////////////////////////////
        public static string ConvertToStr(sbyte t10Deg)
        {
            decimal deg = Convert.ToDecimal(t10Deg) / (Decimal)10.0;
            // Zero prints as "0"; otherwise one decimal place always shows, in the current
            // culture's separator, e.g. 25 gives "2.5" and -5 gives "-0.5".
            if (deg == (Decimal)0.0) return ("0");
            else return (string.Format("{0:0.0}", deg));
        }

        ///////////////////////////////////////////////////////////////////////////////////////////////////////
        public static string ConvertToStr(Int32 t10Deg)
        {
            decimal deg = Convert.ToDecimal(t10Deg) / (Decimal)10.0;
            // The "#.#" pattern drops optional zeros, so 20 gives "2" and 5 gives ".5", unlike the
            // sbyte overload.
            if (deg == (Decimal)0.0) return ("0");
            else return (deg.ToString("#.#"));
        }
    }
}
