namespace Braveren.AppFramework.WPF
{
    using System;
    using System.Text.RegularExpressions;
    using System.Globalization;

    /// <summary>
    /// A collection of tools for regular expression handling and predefined regular expressions.
    /// </summary>
    public static class RegularExpression
    {
        /// <summary>
        /// IgnorePatternWhitespace makes the spaces around "|" in the time span patterns
        /// insignificant. Only those patterns use these options.
        /// </summary>
        private static RegexOptions s_DefaultOptions = RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace;

        /// <summary>
        /// Creates a regular expression that matches any input of only lower case letters.
        /// </summary>
        /// <returns>
        /// A regular expression that matches any input of lower case letters only.
        /// </returns>
        public static Regex CreateKeyLowerCaseLetters() { return new Regex("^([a-z]+)$"); }

        /// <summary>
        /// Creates a regular expression that matches any input of only upper case letters.
        /// </summary>
        /// <returns>
        /// A regular expression that matches any input of upper case letters only.
        /// </returns>
        public static Regex CreateKeyUpperCaseLetters() { return new Regex("^([A-Z]+)$"); }

        /// <summary>
        /// Creates a regular expression that matches any input of only letters.
        /// </summary>
        /// <returns>
        /// A regular expression that matches any input of letters only.
        /// </returns>
        public static Regex CreateKeyLetters() { return new Regex("^([a-zA-Z]+)$"); }

        /// <summary>
        /// Creates a regular expression that matches any input of only digits.
        /// </summary>
        /// <returns>
        /// A regular expression that matches any input of only digits.
        /// </returns>
        public static Regex CreateKeyDigits() { return new Regex("^([0-9]+)$"); }

        /// <summary>
        /// Creates a regular expression that matches any input of only digits and letters.
        /// </summary>
        /// <returns>
        /// A regular expression that matches any input of only digits and letters.
        /// </returns>
        public static Regex CreateKeyAlphaNumeric() { return new Regex("^([a-zA-Z0-9]+)$"); }

        /// <summary>
        /// Creates a regular expression that matches any input of only digits and letters and the '@' symbol.
        /// </summary>
        /// <returns>
        /// A regular expression that matches any input of only digits, letters and '@'.
        /// </returns>
        public static Regex CreateKeyEmail() { return new Regex("^([a-zA-Z0-9@._%+-]+)$"); }

        /// <summary>
        /// Creates a regular expression that matches any input of only numeric key characters.
        /// </summary>
        /// <returns>
        /// A regular expression that matches any input of only numeric key characters.
        /// </returns>
        public static Regex CreateKeyNumeric() { return CreateKeyNumeric(CultureInfo.CurrentCulture); }

        /// <summary>
        /// Creates a regular expression that matches any input of only numeric key characters.
        /// </summary>
        /// <param name="cultureInfo">
        /// The culture to use for the regular expression.
        /// </param>
        /// <returns>
        /// A regular expression that matches any input of only numeric key characters.
        /// </returns>
        public static Regex CreateKeyNumeric(CultureInfo cultureInfo)
        {
            // If no culture was given, use the current one.
            if (cultureInfo == null) cultureInfo = CultureInfo.CurrentCulture;
            // Create the expression.
            return new Regex("^([0-9" + cultureInfo.NumberFormat.NumberDecimalSeparator + "]+)$");
        }

        /// <summary>
        /// Creates a regular expression that matches any input of only time span key characters.
        /// </summary>
        /// <returns>
        /// A regular expression that matches any input of only time span key characters.
        /// </returns>
        public static Regex CreateKeyTimeSpan() { return CreateKeyTimeSpan(CultureInfo.CurrentCulture); }

        /// <summary>
        /// Creates a regular expression that matches any input of only time span key characters.
        /// </summary>
        /// <param name="cultureInfo">
        /// The culture to use for the regular expression.
        /// </param>
        /// <returns>
        /// A regular expression that matches any input of only time span key characters.
        /// </returns>
        public static Regex CreateKeyTimeSpan(CultureInfo cultureInfo)
        {
            // If no culture was given, use the current one.
            if (cultureInfo == null) cultureInfo = CultureInfo.CurrentCulture;
            // Create the expression.
            return new Regex("^([0-9" + cultureInfo.DateTimeFormat.TimeSeparator + "]+)$");
        }

        /// <summary>
        /// Creates a regular expression that matches any input of only date-time key characters.
        /// </summary>
        /// <returns>
        /// A regular expression that matches any input of only date-time key characters.
        /// </returns>
        public static Regex CreateKeyDateTime() { return CreateKeyDateTime(CultureInfo.CurrentCulture); }

        /// <summary>
        /// Creates a regular expression that matches any input of only date-time key characters.
        /// </summary>
        /// <param name="cultureInfo">
        /// The culture to use for the regular expression.
        /// </param>
        /// <returns>
        /// A regular expression that matches any input of only date-time key characters.
        /// </returns>
        public static Regex CreateKeyDateTime(CultureInfo cultureInfo)
        {
            // The allowed set is digits, a space and both separators. For example, with "/" and
            // ":" it accepts "12/05 10:30".
            if (cultureInfo == null) cultureInfo = CultureInfo.CurrentCulture;
            string allowedChars = cultureInfo.DateTimeFormat.DateSeparator + cultureInfo.DateTimeFormat.TimeSeparator; 
            return new Regex("^([0-9 " + allowedChars  + "]+)$");
        }

        /// <summary>
        /// Creates a regular expression that matches any input of only the given characters.
        /// </summary>
        /// <param name="allowedCharacters">
        /// The characters to allow. These must be properly escaped to ensure a proper regular expression as a result.
        /// </param>
        /// <returns>
        /// A regular expression that matches any input of only the given characters.
        /// </returns>
        public static Regex CreateKeyCharacters(string allowedCharacters)
        {
            // Escape handles only some characters. A '-' between other characters still forms a
            // range inside the class.
            return new Regex("^([" + Escape(allowedCharacters) + "]+)$");
        }

        /// <summary>
        /// With extended numbers, each part may be one or two digits of any value, and seconds
        /// alone are accepted. Otherwise minutes and seconds must be two digits from 00 to 59.
        /// </summary>
        public static Regex CreateTimeSpan(Boolean allowExtendedNumbers)
        {
            if (allowExtendedNumbers)
            {
                // The alternatives are grouped, so '^' and '$' anchor each of them at both ends.
                return new Regex("^(?:(?<Hour>\\d{1,2}):(?<Minutes>\\d{1,2}):(?<Seconds>\\d{1,2}) | (?<Minutes>\\d{1,2}):(?<Seconds>\\d{1,2}) | (?<Seconds>\\d{1,2}))$", s_DefaultOptions);
            }
            else
            {
                // Here both alternatives are grouped, so each is anchored at the start and the
                // end.
                return new Regex("^(?:(?<Hour>\\d{1,2}):(?<Minutes>[0-5]\\d):(?<Seconds>[0-5]\\d) | (?<Minutes>[0-5]\\d):(?<Seconds>[0-5]\\d))$", s_DefaultOptions);
            }
        }

        /// <summary>
        /// Creates a regular expression that matches any input of valid e-mail address.
        /// </summary>
        /// <returns>
        /// A regular expression that matches any input of valid e-mail address.
        /// </returns>
        public static Regex CreateEmail() { return new Regex("^([A-Z0-9._%+-]+@[A-Z0-9.-]+\\.[A-Z]{2,6})$", RegexOptions.IgnoreCase); }

        /// <summary>
        /// Escapes the specified text.
        /// </summary>
        /// <param name="text">
        /// The specified text.
        /// </param>
        /// <returns>
        /// The escaped text.
        /// </returns>
        public static string Escape(string text)
        {
            // Escape the backslash.
            text = text.Replace("\\", "\\\\");
            // Escape the full stop.
            text = text.Replace(".", "\\.");
            // Escape the ^ character.
            text = text.Replace("^", "\\^");
            // Escape the $ character.
            text = text.Replace("$", "\\$");
            // Escape the + character.
            text = text.Replace("+", "\\+");
            // Escape the | character.
            text = text.Replace("|", "\\|");
            // Escape the { character.
            text = text.Replace("{", "\\{");
            // Escape the } character.
            text = text.Replace("}", "\\}");
            // Escape the [ character.
            text = text.Replace("[", "\\[");
            // Escape the ] character.
            text = text.Replace("]", "\\]");
            // Escape the ( character.
            text = text.Replace("(", "\\(");
            // Escape the ) character.
            text = text.Replace(")", "\\)");
            // Escape the * character.
            text = text.Replace("*", "\\*");
            // Escape the ? character.
            text = text.Replace("?", "\\?");
            // Return the result.
            return text;
        }

    }
}
