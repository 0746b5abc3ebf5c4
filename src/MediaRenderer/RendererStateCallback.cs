using System;

namespace MediaController.MediaRenderer
{
	/// <summary>
	/// Callback Delegate for RendererState Changed
	/// </summary>
    public delegate void StateChangedDelegate(string message, string value);

	/// <summary>
	/// Renderer error code
	/// </summary>
	public enum StandardError
{
		/// <summary>
		/// Generic is zero, so it is the default value of an unset StandardError.
		/// </summary>
		Generic,
		Play,
		Pause,
		Stop,
		Seek,
		Volume,
		Mute,
		FormatNotSupported,
		SeekNotSupported
	}
}
