/*
 * Chooses which of a playlist item's advertised resolutions to stream to a renderer. The native
 * choice is the first entry whose protocol string lacks "CI=1". The renderer-based overload
 * matches the item's list against the renderer's protocol sink info through ProtocolHelper, lets
 * the device shim pick among the matches, and falls back to the first match. The string-based
 * overload first drops rtsp entries and then returns the first match. Both matching overloads
 * throw FormatNotSupported when nothing matches.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Windows;

using MediaController.Utils;
using MediaController.Common;
using MediaController.MediaRenderer;

namespace MediaController.Formats
{
    public class ResolutionSelector : IResolutionSelector
    {
        ILog logger = FileLogger.Instance;


        /// <summary>
        /// Walks the item's list in order and returns the first entry without "CI=1". It returns
        /// null when the list is empty or every entry contains it.
        /// </summary>
        public Resolution GetNativeResolution(PlayListItem item)
        {
            Resolution res = null;
            List<Resolution> availableResolutions = item.AllSupportedResolutions();
            foreach (Resolution each in availableResolutions)
            {
                if (!each.Protocol.Contains("CI=1"))
                {
                    res = each;
                    break;
                }
            }

            return res;
        }

        public Resolution GetBestResolution(Renderer renderer, PlayListItem item)
        {
            List<Resolution> availableResolutions = item.AllSupportedResolutions();

            // Quavilor does not honor their own advertisement as of now
            if (item.LibraryContainer.Server.IsQuavilorTVDMS && renderer.IsQuavilorTV)
            {
                // When both the server and renderer flags are set, matching is skipped entirely.
                // There is no count check before this, so an empty list throws an index exception
                // here.
                return availableResolutions[0];
            }


            logger.Log(LogLevel.DEBUG, "ProtoSinkInfo {0}", renderer.ProtocolSinkInfo);

            for (int cnt = 0; cnt < availableResolutions.Count; cnt++)
            {
                logger.Log(LogLevel.DEBUG, "AvailableResolutions {0},{1} \n", cnt, availableResolutions[cnt]);
            }

            // The helper is built from the sink info and the item, and filters the available list
            // down to the entries the renderer can take.
            ProtocolHelper helper = new ProtocolHelper(renderer.ProtocolSinkInfo, item);

            List<Resolution> matches = helper.GetPossibleMatches(availableResolutions);

            if (matches.Count == 0)
            {
                throw new StandardErrorException(StandardError.FormatNotSupported);
            }

            foreach (Resolution match in matches)
            {
                logger.Log(LogLevel.DEBUG, "SelectedResolutions {0}\n", match.ToString());
            }

            // The shim receives both the matches and the unfiltered list. A null result falls back
            // to matches[0], which exists because the empty case already threw.
            Resolution selectedResolution = DeviceSpecific.DeviceShim.GetPreferredResolution(renderer, matches, availableResolutions);
            if (selectedResolution == null)
            {
                logger.Log(LogLevel.WARNING, "None got selected. Picking the first.");
                selectedResolution = matches[0];
            }
            return selectedResolution;
        }

        /// <summary>
        /// Variant for callers that only have a sink info string. It applies no device-specific
        /// preference.
        /// </summary>
        public Resolution GetBestResolution(string protocolSinkInfo, PlayListItem item)
        {
            List<Resolution> availableResolutions = item.AllSupportedResolutions();

            // This check runs before rtsp entries are removed. A list holding only rtsp entries
            // therefore passes it and goes to matching with an empty list.
            if (availableResolutions.Count == 0)
            {
                throw new StandardErrorException(StandardError.FormatNotSupported);
            }

            // Remove stuff we cannot use for selection purposes
            for (int cnt = availableResolutions.Count - 1; cnt >= 0; cnt--)
            {
                // Neither, Quavilor nor Sony devices advertise rtsp
                // Remove the protocol from the matching criteria so that we can 
                // match Quavilor with their own ProtocolSinkInfo
                if (availableResolutions[cnt].Protocol.StartsWith("rtsp"))
                    availableResolutions.RemoveAt(cnt);
            }
            // Logging is guarded so the loop runs only at DEBUG. The indices shown are taken after
            // removal: for example, a list of [rtsp, http-get] logs http-get at index 0.
            if (logger.Level == LogLevel.DEBUG)
            {

                logger.Log(LogLevel.DEBUG, "ProtoSinkInfo {0}", protocolSinkInfo);
                for (int cnt = 0; cnt < availableResolutions.Count; cnt++)
                {
                    logger.Log(LogLevel.DEBUG, "AvailableResolutions {0},{1} \n", cnt, availableResolutions[cnt]);
                }
            }


            ProtocolHelper helper = new ProtocolHelper(protocolSinkInfo, item);
           
            List<Resolution> matches = helper.GetPossibleMatches(availableResolutions);

            if (matches.Count == 0)
            {
                throw new StandardErrorException(StandardError.FormatNotSupported);
            }

            if (logger.Level == LogLevel.DEBUG)
            {
                foreach (Resolution match in matches)
                {
                    logger.Log(LogLevel.DEBUG, "SelectedResolutions {0}\n", match.ToString());
                }
            }

            // The first match wins, so the order produced by GetPossibleMatches decides the
            // result.
            return matches[0];
        }    

    }
}
