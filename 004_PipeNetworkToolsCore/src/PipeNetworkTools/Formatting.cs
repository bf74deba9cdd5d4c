using System;
using System.Globalization;
using System.Linq;
using System.Text;
using PipeNetworkToolsCore.Classes;

namespace PipeNetworkTools
{
    /// <summary>
    /// Text forms of numbers for labels, tables and messages: fixed decimals, leading digits,
    /// stations, feet and inches, and elevation mode names. Numbers are written in the current
    /// culture, so the text reads back with double.Parse.
    /// </summary>
    public static class Formatting
    {
        /// <summary>The value with exactly the given number of decimals: 2.5 with 3 gives "2.500".</summary>
        public static string CorrectPrecision(double value, int precision)
        {
            if (double.IsNaN(value) || double.IsInfinity(value))
            {
                return "";
            }
            return Math.Round(value, Math.Max(0, Math.Min(15, precision)), MidpointRounding.AwayFromZero)
                .ToString("F" + Math.Max(0, precision), CultureInfo.CurrentCulture);
        }

        /// <summary>Number text reformatted to the precision; other text is returned as it is.</summary>
        public static string CorrectPrecision(string value, int precision)
        {
            if (double.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out double d))
            {
                return CorrectPrecision(d, precision);
            }
            return value ?? "";
        }

        /// <summary>
        /// Pads the whole-number part with zeros to the given number of digits: ("5.20", 2) gives
        /// "05.20" and (7, 3) gives "007". With 0 digits a lone leading zero is dropped ("0.5"
        /// gives ".5").
        /// </summary>
        public static string LeadingDigits(string value, int digits)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value ?? "";
            }
            string sep = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            string sign = value.StartsWith("-") ? "-" : "";
            string body = sign.Length > 0 ? value.Substring(1) : value;
            int pos = body.IndexOf(sep, StringComparison.Ordinal);
            string whole = pos >= 0 ? body.Substring(0, pos) : body;
            string rest = pos >= 0 ? body.Substring(pos) : "";
            if (!whole.All(char.IsDigit))
            {
                return value;
            }
            if (digits <= 0)
            {
                whole = whole.TrimStart('0');
                if (whole.Length == 0 && rest.Length == 0)
                {
                    whole = "0";
                }
            }
            else
            {
                whole = whole.PadLeft(digits, '0');
            }
            return sign + whole + rest;
        }

        public static string LeadingDigits(int value, int digits)
        {
            return LeadingDigits(value.ToString(CultureInfo.CurrentCulture), Math.Max(1, digits));
        }

        /// <summary>
        /// Station text: 1234.5 gives "1+234.50" in a metric drawing (1000-unit stations) and
        /// "12+34.50" in a feet drawing (100-unit stations), with the precision given.
        /// </summary>
        public static string ConvertToStation(double station, int precision)
        {
            if (double.IsNaN(station))
            {
                return "";
            }
            bool feet = false;
            try
            {
                feet = Civil3D.Settings.DrawingSettings.UnitZoneSettings.DrawingUnitIsFeet();
            }
            catch (Exception)
            {
            }
            int stationLength = feet ? 100 : 1000;
            string text = CorrectPrecision(Math.Abs(station), precision);
            double rounded = double.Parse(text, CultureInfo.CurrentCulture);
            long major = (long)Math.Floor(rounded / stationLength + 1e-9);
            string minor = CorrectPrecision(rounded - major * stationLength, precision);
            minor = LeadingDigits(minor, feet ? 2 : 3);
            return (station < 0 ? "-" : "") + major.ToString(CultureInfo.CurrentCulture) + "+" + minor;
        }

        /// <summary>
        /// Feet as feet and inches to the nearest sixteenth: 1.5 gives 1'-6", 0.27 gives 0'-3 1/4".
        /// </summary>
        public static string ToFeetAndInches(double feet)
        {
            if (double.IsNaN(feet))
            {
                return "";
            }
            string sign = feet < 0 ? "-" : "";
            long sixteenths = (long)Math.Round(Math.Abs(feet) * 12 * 16, MidpointRounding.AwayFromZero);
            long wholeFeet = sixteenths / (12 * 16);
            long restSixteenths = sixteenths % (12 * 16);
            long inches = restSixteenths / 16;
            long num = restSixteenths % 16;
            long den = 16;
            while (num > 0 && num % 2 == 0)
            {
                num /= 2;
                den /= 2;
            }
            var sb = new StringBuilder();
            sb.Append(sign).Append(wholeFeet).Append("'-").Append(inches);
            if (num > 0)
            {
                sb.Append(' ').Append(num).Append('/').Append(den);
            }
            sb.Append('"');
            return sb.ToString();
        }

        /// <summary>
        /// True when every letter of the text is upper case, false when every letter is lower
        /// case, null when the case is mixed or there are no letters.
        /// </summary>
        public static bool? IsUpperCase(string text)
        {
            var letters = (text ?? "").Where(char.IsLetter).ToList();
            if (letters.Count == 0)
            {
                return null;
            }
            if (letters.All(char.IsUpper))
            {
                return true;
            }
            if (letters.All(char.IsLower))
            {
                return false;
            }
            return null;
        }

        /// <summary>
        /// The elevation mode as words for prompts and messages ("Crown", "Outside Bottom"). The
        /// mode names alias each other, so the words follow the value, not the name.
        /// </summary>
        public static string ConvertMode(global::Settings.Enums.AlignMode mode)
        {
            switch (mode)
            {
                case global::Settings.Enums.AlignMode.Centerline: return "Centerline";
                case global::Settings.Enums.AlignMode.Crown: return "Crown";
                case global::Settings.Enums.AlignMode.Invert: return "Invert";
                case global::Settings.Enums.AlignMode.Top: return "Outside Top";
                case global::Settings.Enums.AlignMode.Bottom: return "Outside Bottom";
                default: return mode.ToString();
            }
        }
    }
}
