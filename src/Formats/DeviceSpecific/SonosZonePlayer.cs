/*
 * Shim that the DeviceShimAttribute lets the DeviceShim registry find; it claims renderers whose
 * model name contains the Sonos ZonePlayer text and picks one of the selected resolutions, linear
 * PCM first, then MP3.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MediaController.MediaRenderer;
using MediaController.Common;

namespace MediaController.Formats.DeviceSpecific
{
    [DeviceShimAttribute]
    class SonosZonePlayer : DeviceShim
    {
        #region DeviceShim implementation


        public override Resolution GetPreferredResolution(List<Resolution> selected, List<Resolution> available)
        {
            foreach (Resolution r in selected)
            {
                // first prefer linear PCM
                if (r.Protocol.Contains("DLNA.ORG_PN=LPCM"))
                    return r;
            }

            foreach (Resolution r in selected)
            {
                // next look for mp3
                if (r.Protocol.Contains("DLNA.ORG_PN=MP3"))
                    return r;
            }

            // With no LPCM or MP3 among the selected resolutions the result is null, not the first
            // selected one.
            return null;
        }


        public override bool WantThisDevice(Renderer renderer)
        {
            return (renderer.ModelName.Contains("Sonos ZonePlayer"));
        }

        #endregion

    }
}
