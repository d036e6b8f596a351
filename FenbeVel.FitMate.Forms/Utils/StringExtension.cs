/*
 * Adds an email-format check to strings. Null or whitespace input fails, and anything else must
 * match the pattern in full.
 */
using System.Text.RegularExpressions;

namespace FenbeVel.FitMate.Forms.Utils
{
    public static class StringExtension
    {
        private static readonly Regex EmailRegex = new Regex(
            @"^([\w\.\-]+)@([\w\-]+)((\.(\w){2,})+)$",
            RegexOptions.CultureInvariant);

        public static bool IsValidEmail(this string email)
        {
            if (string.IsNullOrWhiteSpace(email)) return false;

            return EmailRegex.IsMatch(email);
        }
    }

}
