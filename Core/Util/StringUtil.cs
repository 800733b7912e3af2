namespace AlveNix.Cag.Core.Util
{
    using System;
    using System.Linq;
    using System.Text;
    using System.Xml;

    public static class StringUtil
    {
        /// <summary>
        /// Answers that dmidecode gives where the firmware holds no value.
        /// </summary>
        private static readonly string[] UnavailableValues = { "Not Specified", "Not Provided", "Not Available", "Unknown", "To Be Filled By O.E.M." };

        /// <summary>
        /// Twelve hex digits, such as "0A1B2C3D4E5F", become "0A:1B:2C:3D:4E:5F". Anything else is
        /// returned as it is.
        /// </summary>
        public static string FormatMACAddress(string mac)
        {
            if (mac == null || mac.Length != 12 || !mac.All(Uri.IsHexDigit))
            {
                return mac;
            }

            return string.Join(":", Enumerable.Range(0, 6).Select(i => mac.Substring(i * 2, 2)));
        }

        /// <summary>
        /// A placeholder answer such as "Not Specified" becomes empty; other values are kept.
        /// </summary>
        public static string PurgeUnavailable(string value)
        {
            return value != null && UnavailableValues.Any(u => u.Equals(value.Trim(), StringComparison.OrdinalIgnoreCase)) ? string.Empty : value;
        }

        /// <summary>
        /// Drops the characters that XML 1.0 does not allow, such as control characters.
        /// </summary>
        public static string XmlBadCharRemove(this string text)
        {
            var result = new StringBuilder(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                if (XmlConvert.IsXmlChar(text[i]))
                {
                    result.Append(text[i]);
                }
                else if (i + 1 < text.Length && XmlConvert.IsXmlSurrogatePair(text[i + 1], text[i]))
                {
                    result.Append(text, i++, 2);
                }
            }

            return result.ToString();
        }
    }
}
