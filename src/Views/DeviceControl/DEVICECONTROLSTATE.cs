namespace MediaController.Views.DeviceControl
{
    /// <summary>
    /// Type of DeviceControl.DeviceControlState. The code names no value, so the property keeps
    /// its default of zero.
    /// </summary>
    public enum DEVICECONTROLSTATE
    {
    }
}
