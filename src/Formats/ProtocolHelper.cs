using System;
using System.Collections.Generic;
using MediaController.Common;

namespace MediaController.Formats
{
    /// <summary>
    /// Matches the res entries of a playlist item against the protocolInfo list a renderer sinks.
    /// A protocolInfo reads "protocol:network:contentFormat:additionalInfo", e.g.
    /// "http-get:*:audio/mpeg:DLNA.ORG_PN=MP3".
    /// </summary>
    public class ProtocolHelper
    {
        private readonly List<ProtocolInfo> sinkInfos;

        /// <summary>
        /// The item's entries are the ones handed to GetPossibleMatches.
        /// </summary>
        public ProtocolHelper(string protocolSinkInfo, PlayListItem item)
        {
            sinkInfos = ProtocolInfoParser.GetProtocolInfos(protocolSinkInfo);
        }

        /// <summary>
        /// The entries of available that some sink entry accepts, in their own order; empty when the
        /// renderer plays none of them.
        /// </summary>
        public List<Resolution> GetPossibleMatches(List<Resolution> available)
        {
            List<Resolution> matches = new List<Resolution>();
            foreach (Resolution resolution in available)
            {
                ProtocolInfo offered = new ProtocolInfo(resolution.Protocol);
                if (sinkInfos.Exists(sink => Accepts(sink, offered)))
                {
                    matches.Add(resolution);
                }
            }
            return matches;
        }

        /// <summary>
        /// Protocol, network and content format must be equal (ignoring case), where "*" on either
        /// side of network, or on the sink's side of the content format, takes anything; then the
        /// formats ProtocolInfo reads from the additional info must be equal, unless the sink's is
        /// "*".
        /// </summary>
        private static bool Accepts(ProtocolInfo sink, ProtocolInfo offered)
        {
            string[] sinkFields = sink.OriginalString.Trim().Split(':');
            string[] offeredFields = offered.OriginalString.Trim().Split(':');
            if (sinkFields.Length < 3 || offeredFields.Length < 3)
            {
                return false;
            }

            return Same(sinkFields[0], offeredFields[0]) &&
                (sinkFields[1] == "*" || offeredFields[1] == "*" || Same(sinkFields[1], offeredFields[1])) &&
                (sinkFields[2] == "*" || Same(sinkFields[2], offeredFields[2])) &&
                (sink.Format == "*" || Same(sink.Format, offered.Format));
        }

        private static bool Same(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }
    }
}
