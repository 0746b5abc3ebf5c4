using System;
using System.Collections.Generic;
using MediaController.MediaRenderer;
using MediaController.Common;

namespace MediaController.Formats.DeviceSpecific
{
    /// <summary>
    /// Base for per-device format filters. Concrete shims are found by their DeviceShimAttribute
    /// when this type is first touched.
    /// </summary>
    public abstract class DeviceShim
    {
        // simple registry so we can pick the right shim type, at run-time, for whatever device may be connected.
        protected static List<Type> availableShims;

        /// <summary>
        /// Try to find a shim registered that wants to filter what the user has chosen based on the device's
        /// capabilities.
        /// </summary>
        public static Resolution GetPreferredResolution(Renderer device, List<Resolution> selected, List<Resolution> available)
        {
            // A fresh instance is created on every call, so shims must have a public parameterless
            // constructor and keep no state between calls.
            foreach (Type t in availableShims)
            {
                DeviceShim shim = (DeviceShim) Activator.CreateInstance(t);
                // The first shim that claims the device wins, in the order GetTypes returned them,
                // and its answer is final even when it is null.
                if (shim.WantThisDevice(device))
                    return shim.GetPreferredResolution(selected, available);
            }
            // nothing wanted it, return the default which is just the first selected resolution, if any.
            if (selected.Count == 0)
                return null;

            return selected[0];
        }

        public abstract Resolution GetPreferredResolution(List<Resolution> selected, List<Resolution> available);
        public abstract bool WantThisDevice(Renderer renderer);

        /// <summary>
        /// Only types in this assembly are scanned; a shim marked with the attribute elsewhere is
        /// never registered.
        /// </summary>
        static DeviceShim()
        {
            availableShims = new List<Type>();
            Type[] types = typeof(DeviceShim).Assembly.GetTypes();
            foreach (Type t in types)
            {
                object[] attribs = t.GetCustomAttributes(typeof(DeviceShimAttribute), true);
                if (attribs.Length > 0)
                    Register(t);
            }
        }

        protected static int Register(Type t)
        {
            availableShims.Add(t);
            return availableShims.Count;
        }
    }
}
