using System.Text.RegularExpressions;

namespace MediaController.Formats
{
    internal class ProtocolInfo
    {
        /// <summary>
        /// Captures the first "DLNA.ORG_PN=" token, case-insensitively; the "." matches any
        /// character, and the value is letters, digits and underscores only.
        /// </summary>
        private static Regex formatExpression = new Regex("(DLNA.ORG_PN=[A-Z0-9_]+)", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);

        public string OriginalString { get; set; }

        public string Format { get; set; }

        public ProtocolInfo(string infoString)
        {
            OriginalString = infoString;
            // Wildcard default, kept when the info string carries no DLNA.ORG_PN token.
            Format = "*";

            var formatMatch = formatExpression.Match(OriginalString);
            if (formatMatch.Success)
            {
                // Format keeps the whole token with its prefix, e.g. "DLNA.ORG_PN=MP3", not just
                // the value after "=".
                Format = formatMatch.Result("$1");
            }
        }
    }
}
