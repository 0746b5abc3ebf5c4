using System;
using System.Windows;

namespace MediaController.ViewUtils
{
    /// <summary>
    /// This indicates what btn will be placed on the message box.
    /// </summary>
    [Flags]
    public enum MsgBoxButtonType
    {
        /// <summary>
        /// Bit values combine, for example OK | CANCEL is 3 and YES | NO is 12; there is no zero
        /// member.
        /// </summary>
        OK = 0x01,
        CANCEL = 0x02,
        YES = 0x04,
        NO = 0x08
    }

}
