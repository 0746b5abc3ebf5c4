/*
 * Declares an internal attribute with no members; only its presence carries information.
 */
namespace MediaController.Formats.DeviceSpecific
{
    using System;

    using MediaController.Views.Setting;
    using MediaController.Utils;

    class DeviceShimAttribute : Attribute
    {
    }
}
