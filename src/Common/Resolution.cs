using System;
using System.Windows;

namespace MediaController.Common
{
    /// <summary>
    /// One res entry of a playlist item: how it is served (protocolInfo), where, how long it plays
    /// and its picture size (empty when the server does not tell).
    /// </summary>
    public class Resolution
    {
        public Resolution(string protocol, Uri url, TimeSpan duration, Size size)
        {
            Protocol = protocol;
            Url = url;
            Duration = duration;
            Size = size;
        }

        public string Protocol { get; private set; }

        public Uri Url { get; private set; }

        public TimeSpan Duration { get; private set; }

        public Size Size { get; private set; }

        public override string ToString()
        {
            return string.Format("{0} {1} {2}x{3} {4}", Protocol, Url, Size.Width, Size.Height, Duration);
        }
    }
}
