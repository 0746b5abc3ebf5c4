/*
 * Icon kinds for a message box, with None as the last value.
 */
using System.Windows.Controls;
using System.Windows;

namespace MediaController.ViewModels
{
    public enum MsgBoxIconType
    {
        Warning,
        Info,
        Question,
        None
    }
}
