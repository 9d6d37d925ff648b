using System.Linq;

namespace DorriFen.Driver.Extensions
{
    /// <summary>
    /// Philippine mobile numbers. On screen a number reads "+63 (917) 123-4567" (18 characters);
    /// the API gets the digits with the country code, "639171234567" (the server compares the
    /// last 10 digits). Typed input may start with "0", "63" or "+63".
    /// </summary>
    public static class PhoneNumberExtension
    {
        public const string CountryCode = "63";

        /// <summary>The up to 10 national digits of a number (without 0, 63 or +63 in front).</summary>
        public static string NationalDigits(this string phone)
        {
            var digits = new string((phone ?? "").Where(char.IsDigit).ToArray());
            if (digits.StartsWith(CountryCode) && ((phone ?? "").TrimStart().StartsWith("+") || digits.Length > 10))
            {
                digits = digits.Substring(CountryCode.Length);
            }
            digits = digits.TrimStart('0');
            return digits.Length > 10 ? digits.Substring(0, 10) : digits;
        }

        /// <summary>
        /// forApi true: "639171234567" for the API. forApi false: the display form, built up as far
        /// as the digits go ("+63 (917", "+63 (917) 123", ...), or "" without digits.
        /// </summary>
        public static string Format(this string phone, bool forApi)
        {
            var digits = phone.NationalDigits();
            if (forApi)
            {
                return CountryCode + digits;
            }
            if (digits.Length == 0)
            {
                return "";
            }
            var text = "+" + CountryCode + " (" + digits.Substring(0, System.Math.Min(3, digits.Length));
            if (digits.Length > 3)
            {
                text += ") " + digits.Substring(3, System.Math.Min(3, digits.Length - 3));
            }
            if (digits.Length > 6)
            {
                text += "-" + digits.Substring(6);
            }
            return text;
        }
    }
}
