/*
 * Two main-window states with implicit values 0 and 1.
 */
using System.Windows;
using System.Windows.Controls;

namespace MediaController.Views
{
    public enum MAINWINDOWSTATE
    {
        DEVICESELECTOR,
        CONTENTSELECTOR,
    }
}
