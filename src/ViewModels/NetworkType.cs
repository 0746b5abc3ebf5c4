namespace MediaController.ViewModels
{
    /// <summary>
    /// PC Network type
    /// </summary>
    enum NetworkType
    {
			/// <summary>
			/// Internal to the assembly; Wired is zero and the default.
			/// </summary>
			Wired,
			Wireless
    }
}
