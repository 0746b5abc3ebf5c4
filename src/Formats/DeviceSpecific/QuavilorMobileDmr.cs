using System;
using System.Collections.Generic;
using System.Linq;
using MediaController.MediaRenderer;

namespace MediaController.Formats.DeviceSpecific
{
    /// <summary>
    /// Shim chosen for matching Quavilor mobile renderers, restricting them to WMVMED_BASE
    /// resources.
    /// </summary>
    [DeviceShim]
    class QuavilorMobileDmr : DeviceShim
    {
        /// <summary>
        /// Orders by pixel area; sizes of equal area but different shape both compare as smaller,
        /// so the order is not strictly consistent for them.
        /// </summary>
        int Compare(Common.Resolution a, Common.Resolution b)
        {
            if (a.Size == b.Size)
            {
                return 0;
            }

            if (a.Size.Height * a.Size.Width <= b.Size.Height * b.Size.Width)
            {
                return -1;
            }

            return 1;
        }

        public override Common.Resolution GetPreferredResolution(List<Common.Resolution> selected, List<Common.Resolution> available)
        {
            List<Common.Resolution> suitable = new List<Common.Resolution>();
            foreach (var resolution in available)
            {
                // This detects wmvmed_base case, whereas the old detection
                // was fairly general and picked up collapsed wmv profiles, which
                // puzzled the Quavilor DMR in a big way!
                if (resolution.Protocol.Contains("DLNA.ORG_PN=WMVMED_BASE"))
                {
                    suitable.Add(resolution);
                }
            }

            if (suitable.Count > 0)
            {
                // Ascending by area, so the smallest matching WMVMED_BASE resolution is returned;
                // null means this shim has no preference.
                suitable.Sort(Compare);

                return suitable[0];
            }

            return null;
        }

        /// <summary>
        /// 三星新版本的(如13年Galaxy SIII）始终返回UPNP_E_FILE_NOT_FOUND的错误，所以目前特殊处理。
        /// </summary>
        public override bool WantThisDevice(MediaRenderer.Renderer renderer)
        {
            // Both model name and manufacturer must match, compared without case after lowering.
            return renderer.ModelName.ToLower().Contains("quavilor media renderer") && renderer.Manufacturer.ToLower().Contains("tn");
        }
    }
}
