/*
 * Turns a comma-separated list into ProtocolInfo objects, one per piece, in input order.
 */
namespace MediaController.Formats
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;

    internal class ProtocolInfoParser
    {
        public static List<ProtocolInfo> GetProtocolInfos(string data)
        {
            List<ProtocolInfo> protocolInfos = new List<ProtocolInfo>();

            // Pieces are kept untrimmed and empty ones are kept too, so "a,,b" gives three
            // entries.
            foreach (string protocolInfo in data.Split(new char[] { ','}))
            {
                protocolInfos.Add(new ProtocolInfo(protocolInfo));
            }

            return protocolInfos;
        }
    }
}
