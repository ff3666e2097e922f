/*
 * Validates bound text for WPF input controls and returns only a pass or fail flag, never error
 * content. Validate first checks the length against MinimumLength and MaximumLength. Only if that
 * passes does it apply the check chosen by ValidationType: a character whitelist through
 * IsAlphaNumeric, integer parsing with a range, or MailAddress parsing through IsEmailAddress. The
 * three settings are plain properties, so a rule instance set up in XAML keeps them for every
 * call.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Net.Mail;

namespace SiteManager
{
    /// <summary>
    /// Every failure yields the same ValidationResult with null error content, so a bound control
    /// can show that a field is invalid but not which check failed.
    /// </summary>
    public class AddSiteUserPassValidators : ValidationRule
    {
        /// <summary>
        /// Set the Mimimum Length. Default to -1
        /// </summary>
        public int MinimumLength
        {
            // Text shorter than this fails; the default of -1 lets any length pass, including
            // empty text.
            get { return _minimumLength; }
            set { _minimumLength = value; }
        }
        /// <summary>
        /// Set the Maximum Length. Default to -1
        /// </summary>
        public int MaximumLength
        {
            // The upper limit is checked only when this is above zero, so the default -1, or 0,
            // means no limit.
            get { return _maximumLength; }
            set { _maximumLength = value; }
        }

        /// <summary>
        /// Set the Validation Type
        /// </summary>
        public ValidationTypes ValidationType
        {
            get { return _ValidationType; }
            set { _ValidationType = value; }
        }

        /// <summary>
        /// Validation Method
        /// </summary>
        /// <param name="value"></param>
        /// <param name="cultureInfo"></param>
        /// <returns></returns>
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            ValidationResult result = new ValidationResult(true, null);

            bool isOK = true;
            // Null counts as empty for the length test, and a non-string value is measured by its
            // ToString form.
            string text = (value ?? string.Empty).ToString();

            // Example: with MinimumLength 3 and MaximumLength 8, "ab" fails (2 < 3), "abcdefghi"
            // fails (9 > 8), and "abcd" goes on to the type check.
            if ((text.Length < MinimumLength) || (MaximumLength > 0 && (text.Length > MaximumLength)))
            {
                isOK = false;
            }

            if (isOK)
            {
                //-- Do Further Validations
                switch (_ValidationType)
                {
                    // UsernamePassword and AlphaNumeric apply the same rule: letters and digits
                    // only, with no other characters.
                    case ValidationTypes.UsernamePassword:
                        isOK = IsAlphaNumeric((string)value, string.Empty);
                        break;
                    case ValidationTypes.AlphaNumericWithDecimal:
                        // Also allows '.', so "1.5" passes and "1,5" fails.
                        isOK = IsAlphaNumeric((string)value, ".");
                        break;
                    case ValidationTypes.AlphaNumeric:
                        isOK = IsAlphaNumeric((string)value, string.Empty);
                        break;
                    case ValidationTypes.NetworkPort:
                        Int32 nPort;
                        // The port must parse as an Int32 in the range 1..65535 inclusive; "0",
                        // "65536" and "80a" all fail.
                        if (Int32.TryParse((string)value, out nPort))
                        {
                            if (!((nPort >= 1) && (nPort <= 65535)))
                            {
                                isOK = false;
                            }
                        }
                        else
                        {
                            isOK = false;
                        }
                        break;
                    case ValidationTypes.SerialNumberOrIP:
                        isOK = IsAlphaNumeric((string)value, ".");
                        break;
                    case ValidationTypes.SiteName:
                        // Allows letters, digits, space and a wide set of punctuation; a character
                        // outside that set, such as a tab, fails the name.
                        isOK = IsAlphaNumeric((string)value, ". ~`!@#$%^&*()_-+={}|[]\\:\";'<>?,./");
                        break;
                    case ValidationTypes.Email:
                        isOK = IsEmailAddress((string)value);
                        break;
                    case ValidationTypes.Domain:
                        // Only widens the allowed characters to '.', '_' and '@'; an '@' does not
                        // have to be present.
                        isOK = IsAlphaNumeric((string)value, "._@");
                        break;
                    case ValidationTypes.PositiveNumber:
                        Int32 nNumber;
                        // Any integer of 1 or more passes; text that does not parse, including a
                        // value past Int32.MaxValue, fails.
                        if (Int32.TryParse((string)value, out nNumber))
                        {
                            if (nNumber < 1)
                            {
                                isOK = false;
                            }
                        }
                        else
                        {
                            isOK = false;
                        }
                        break;
                }
            }



            result = new ValidationResult(isOK, null);


            return result;
        }
        /// <summary>
        /// Validates that the string is a valid standard email address
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private bool IsEmailAddress(string value)
        {
            // The value may hold several addresses separated by commas, semicolons, newlines or
            // spaces. Each piece must construct a MailAddress, and the first piece that throws
            // fails the whole value.
            bool valid = true;
            string[] separators = {",", ";", Environment.NewLine, " "};
            string[] addresses = value.Split(separators, StringSplitOptions.RemoveEmptyEntries);
            for (int nIndex = 0; nIndex < addresses.Length; nIndex++)
            {
                try
                {
                    MailAddress test = new MailAddress(addresses[nIndex]);
                }
                catch (Exception)
                {
                    valid = false;
                    break;
                }
            }

            // If the split leaves no pieces, the loop never runs and true is returned.
            return valid;
        }

        /// <summary>
        /// validates that the string is alpha numeric
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private bool IsAlphaNumeric(string value, string other_acceptable)
        {
            // Because this starts as false, an empty string returns false: the loop body never
            // runs.
            bool is_OK = false;
            for (int lpCount = 0; lpCount < value.Length; lpCount++)
            {
                // Each character must be a Unicode letter or digit or match a character in
                // other_acceptable. The first character that matches neither stops the scan with
                // false; for example, "ab-1" with "._@" fails at '-'.
                is_OK = Char.IsLetterOrDigit(value[lpCount]);
                if (!is_OK)
                {
                    for (int internal_count = 0; internal_count < other_acceptable.Length; internal_count++)
                    {
                        is_OK = ((value[lpCount] == other_acceptable[internal_count]));
                        if (is_OK)
                        {
                            break;
                        }
                    }
                }
                if (!is_OK)
                {
                    break;
                }
            }

            return is_OK;
        }

        /// <summary>
        /// The -1 defaults turn off both length limits until a caller sets them.
        /// </summary>
        private int _minimumLength = -1;
        private int _maximumLength = -1;
        ValidationTypes _ValidationType = ValidationTypes.AlphaNumeric;

        /// <summary>
        /// Validation Type of function.
        /// </summary>
        public enum ValidationTypes
        {
            UsernamePassword,
            AlphaNumericWithDecimal,
            AlphaNumeric,
            NetworkPort,
            SerialNumberOrIP,
            SiteName,
            Email,
            Domain,   //-- This one checks for @ sign and allows for domain.net@
            PositiveNumber
        }
    }
}
