// Stand-in for the state of the home network's media renderer behind UPNPAVTOOLKITlib's
// AVTransportClass, RenderingControlClass and AVConnectionManagerClass. One instance per renderer
// device, shared by every service object initialised on it: the transport URI and metadata, the
// transport state, a position that runs with real time while playing and ends the track at the
// duration in the metadata, volume and mute. Each change goes to the IEventSink2 subscribers, in
// order, on a thread of their own, as the real events arrive.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using UPNPAVTOOLKITlib;

namespace UPnPStandIn
{
    internal sealed class RendererState
    {
        public const string NoMediaPresent = "NO_MEDIA_PRESENT", Stopped = "STOPPED", Playing = "PLAYING", PausedPlayback = "PAUSED_PLAYBACK";
        public const string Master = "Master";

        private static readonly string[] ProfiledFormats =
        {
            "http-get:*:audio/mpeg:DLNA.ORG_PN=MP3", "http-get:*:audio/mp4:DLNA.ORG_PN=AAC_ISO_320",
            "http-get:*:audio/vnd.dlna.adts:DLNA.ORG_PN=AAC_ADTS_320", "http-get:*:audio/x-ms-wma:DLNA.ORG_PN=WMABASE",
            "http-get:*:audio/L16;rate=44100;channels=2:DLNA.ORG_PN=LPCM", "http-get:*:video/mp4:DLNA.ORG_PN=AVC_MP4_MP_SD_AAC_MULT5",
            "http-get:*:video/mpeg:DLNA.ORG_PN=MPEG_PS_PAL", "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=AVC_TS_MP_HD_AC3_T",
            "http-get:*:video/x-ms-wmv:DLNA.ORG_PN=WMVMED_FULL", "http-get:*:image/jpeg:DLNA.ORG_PN=JPEG_SM",
            "http-get:*:image/jpeg:DLNA.ORG_PN=JPEG_MED", "http-get:*:image/jpeg:DLNA.ORG_PN=JPEG_LRG", "http-get:*:image/png:DLNA.ORG_PN=PNG_LRG",
        };

        /// <summary>
        /// The formats it plays: common DLNA profiles, and every type the media server serves.
        /// </summary>
        public static readonly string SinkProtocolInfo = string.Join(",",
            ProfiledFormats.Concat(MediaFolder.Kinds.Values.Select(k => "http-get:*:" + k.Mime + ":*").Distinct()));

        private readonly object gate = new object();
        private readonly List<IEventSink2> transportSinks = new List<IEventSink2>();
        private readonly List<IEventSink2> renderingSinks = new List<IEventSink2>();
        private readonly Timer endOfTrack;
        private Task events = Task.FromResult(0);
        private int lastConnectionId;
        private string state = NoMediaPresent;
        private string uri = "";
        private string metadata = "";
        private TimeSpan duration;
        private TimeSpan position;
        private DateTime playingSince;
        private ushort volume = 50;
        private bool mute;

        public RendererState()
        {
            endOfTrack = new Timer(_ =>
            {
                lock (gate)
                {
                    Settle();
                    ScheduleEnd();
                }
            });
        }

        /// <summary>
        /// One consistent reading of the transport.
        /// </summary>
        internal sealed class Reading
        {
            public string State, Uri, Metadata, Actions;
            public TimeSpan Duration, Position;

            public bool HasMedia
            {
                get { return State != NoMediaPresent; }
            }
        }

        public static void CheckInstance(long instanceId)
        {
            if (instanceId != 0)
                throw Faults.Device(718, "Invalid InstanceID");
        }

        public static string Time(TimeSpan time)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}:{1:D2}:{2:D2}", (int)time.TotalHours, time.Minutes, time.Seconds);
        }

        public int NewConnection()
        {
            return Interlocked.Increment(ref lastConnectionId);
        }

        public Reading Read()
        {
            lock (gate)
            {
                Settle();
                return new Reading { State = state, Uri = uri, Metadata = metadata, Actions = Actions(), Duration = duration, Position = Position() };
            }
        }

        public void SetTransportUri(string currentUri, string currentUriMetaData)
        {
            if (string.IsNullOrEmpty(currentUri))
                throw Faults.Device(402, "Invalid Args");
            lock (gate)
            {
                Settle();
                uri = currentUri;
                metadata = currentUriMetaData ?? "";
                duration = DurationIn(currentUri, metadata);
                position = TimeSpan.Zero;
                playingSince = DateTime.UtcNow;
                ChangeState(state == NoMediaPresent ? Stopped : state);
            }
        }

        public void Play(string speed)
        {
            if (speed != "1")
                throw Faults.Device(717, "Play speed not supported");
            lock (gate)
            {
                Settle();
                if (state == NoMediaPresent)
                    throw Faults.Device(701, "Transition not available");
                ChangeState(Playing);
            }
        }

        public void Pause()
        {
            lock (gate)
            {
                Settle();
                if (state != Playing)
                    throw Faults.Device(701, "Transition not available");
                position = Position();
                ChangeState(PausedPlayback);
            }
        }

        public void Stop()
        {
            lock (gate)
            {
                Settle();
                if (state == NoMediaPresent)
                    throw Faults.Device(701, "Transition not available");
                position = TimeSpan.Zero;
                ChangeState(Stopped);
            }
        }

        /// <summary>
        /// REL_TIME or ABS_TIME (the same on a one-track transport) to a time within the track.
        /// </summary>
        public void Seek(string unit, string target)
        {
            if (unit != "REL_TIME" && unit != "ABS_TIME")
                throw Faults.Device(710, "Seek mode not supported");
            TimeSpan time;
            if (!TimeSpan.TryParse(target, CultureInfo.InvariantCulture, out time))
                throw Faults.Device(711, "Illegal seek target");
            lock (gate)
            {
                Settle();
                if (!Actions().Contains("Seek"))
                    throw Faults.Device(701, "Transition not available");
                if (time < TimeSpan.Zero || time > duration)
                    throw Faults.Device(711, "Illegal seek target");
                position = time;
                playingSince = DateTime.UtcNow;
                ScheduleEnd();
            }
        }

        public ushort Volume
        {
            get { lock (gate) return volume; }
        }

        public bool Mute
        {
            get { lock (gate) return mute; }
        }

        public void SetVolume(ushort desiredVolume)
        {
            if (desiredVolume > 100)
                throw Faults.Device(402, "Invalid Args");
            lock (gate)
            {
                if (volume == desiredVolume)
                    return;
                volume = desiredVolume;
                Send(renderingSinks, sink => sink.OnStateChangedLongWithChannel("Volume", Master, desiredVolume));
            }
        }

        public void SetMute(bool desiredMute)
        {
            lock (gate)
            {
                if (mute == desiredMute)
                    return;
                mute = desiredMute;
                Send(renderingSinks, sink => sink.OnStateChangedLongWithChannel("Mute", Master, desiredMute ? 1 : 0));
            }
        }

        /// <summary>
        /// A new subscriber first hears the present TransportState.
        /// </summary>
        public void AdviseTransport(IEventSink2 sink)
        {
            lock (gate)
            {
                Settle();
                transportSinks.Add(sink);
                string present = state;
                Send(new[] { sink }, s => s.OnStateChangedString("TransportState", present));
            }
        }

        /// <summary>
        /// A new subscriber first hears the present Volume and Mute.
        /// </summary>
        public void AdviseRendering(IEventSink2 sink)
        {
            lock (gate)
            {
                renderingSinks.Add(sink);
                int presentVolume = volume, presentMute = mute ? 1 : 0;
                Send(new[] { sink }, s => s.OnStateChangedLongWithChannel("Volume", Master, presentVolume));
                Send(new[] { sink }, s => s.OnStateChangedLongWithChannel("Mute", Master, presentMute));
            }
        }

        public void UnadviseTransport(IEventSink2 sink)
        {
            lock (gate)
                transportSinks.Remove(sink);
        }

        public void UnadviseRendering(IEventSink2 sink)
        {
            lock (gate)
                renderingSinks.Remove(sink);
        }

        private TimeSpan Position()
        {
            if (state != Playing)
                return position;
            TimeSpan now = position + (DateTime.UtcNow - playingSince);
            return duration > TimeSpan.Zero && now > duration ? duration : now;
        }

        private string Actions()
        {
            string seek = duration > TimeSpan.Zero ? ",Seek" : "";
            switch (state)
            {
                case Playing:
                    return "Pause,Stop" + seek;
                case PausedPlayback:
                    return "Play,Stop" + seek;
                case Stopped:
                    return "Play" + seek;
                default:
                    return "";
            }
        }

        /// <summary>
        /// A track that has played to its duration ends: the transport stops at the start.
        /// </summary>
        private void Settle()
        {
            if (state == Playing && duration > TimeSpan.Zero && Position() >= duration)
            {
                position = TimeSpan.Zero;
                ChangeState(Stopped);
            }
        }

        private void ChangeState(string newState)
        {
            if (newState == Playing && state != Playing)
                playingSince = DateTime.UtcNow;
            if (state != newState)
            {
                state = newState;
                Send(transportSinks, sink => sink.OnStateChangedString("TransportState", newState));
            }
            ScheduleEnd();
        }

        private void ScheduleEnd()
        {
            if (state == Playing && duration > TimeSpan.Zero)
                endOfTrack.Change(duration - Position() + TimeSpan.FromMilliseconds(1), Timeout.InfiniteTimeSpan);
            else
                endOfTrack.Change(Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// Queues the event for each subscriber behind the events sent before it.
        /// </summary>
        private void Send(IEnumerable<IEventSink2> sinks, Action<IEventSink2> deliver)
        {
            foreach (IEventSink2 sink in sinks.ToArray())
                events = events.ContinueWith(_ => deliver(sink));
        }

        /// <summary>
        /// The duration of the res that the metadata gives for the URI, else of its first res that
        /// has one; zero when the metadata tells none.
        /// </summary>
        private static TimeSpan DurationIn(string currentUri, string currentUriMetaData)
        {
            try
            {
                XNamespace didl = MediaFolder.DidlNamespace;
                List<XElement> resources = XDocument.Parse(currentUriMetaData).Descendants(didl + "res").Where(r => r.Attribute("duration") != null).ToList();
                XElement res = resources.FirstOrDefault(r => r.Value.Trim() == currentUri) ?? resources.FirstOrDefault();
                TimeSpan time;
                return res != null && TimeSpan.TryParse(res.Attribute("duration").Value, CultureInfo.InvariantCulture, out time) ? time : TimeSpan.Zero;
            }
            catch (XmlException)
            {
                return TimeSpan.Zero;
            }
        }
    }
}
