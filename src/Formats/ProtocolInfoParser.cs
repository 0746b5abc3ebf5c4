namespace MediaController.Formats
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;

    internal class ProtocolInfoParser
    {
        /// <summary>
        /// Splits on every comma with no trimming, so empty segments still become ProtocolInfo
        /// entries. Null data throws.
        /// </summary>
        public static List<ProtocolInfo> GetProtocolInfos(string data)
        {
            List<ProtocolInfo> additionalInfo = new List<ProtocolInfo>();

            foreach (string protocolInfo in data.Split(new char[] { ','}))
            {
                additionalInfo.Add(new ProtocolInfo(protocolInfo));
            }

            return additionalInfo;
        }
    }
}
