// Stand-in for the renderer services of UPNPAVTOOLKITlib (the UPnP AV toolkit interop):
// AVConnectionManagerClass, RenderingControlClass and AVTransportClass. Initialised on the home
// network's media renderer, they all work on its one shared state (UPnPStandIn.RendererState),
// with the single AVTransport and RenderingControl instance 0.
using System.Runtime.InteropServices;
using System.Xml.Linq;
using UPnPStandIn;

namespace UPNPAVTOOLKITlib
{
    /// <summary>
    /// The AVTransport service interface. The program implements it (TransportHelper) but calls
    /// nothing through it.
    /// </summary>
    public interface AVTransport
    {
    }

    public class AVConnectionManagerClass
    {
        private RendererState renderer;

        /// <summary>
        /// Binds the transport and rendering control to the renderer. The server needs no
        /// connection of its own: the renderer fetches its files over HTTP.
        /// </summary>
        public void Init(IUPnPDevice rendererDevice, IUPnPDevice serverDevice, AVTransportClass transport, RenderingControlClass renderingControl)
        {
            StandInDevice device = rendererDevice as StandInDevice;
            if (device == null || device.RendererState == null)
                throw Faults.InvalidArgument("The device is no media renderer.");
            renderer = device.RendererState;
            transport.Renderer = renderer;
            renderingControl.Renderer = renderer;
        }

        public void GetProtocolInfo(ref string source, ref string sink)
        {
            if (renderer == null)
                throw Faults.NotInitialised("ConnectionManager");
            source = "";
            sink = RendererState.SinkProtocolInfo;
        }

        /// <summary>
        /// Every connection gets a new id and shares AVTransport and RenderingControl instance 0.
        /// </summary>
        public void PrepareForConnection(string remoteProtocolInfo, string peerConnectionManager, int peerConnectionID, string direction, ref int connectionID, ref int avTransportID, ref int rcsID)
        {
            if (renderer == null)
                throw Faults.NotInitialised("ConnectionManager");
            if (direction != "Input")
                throw Faults.Device(702, "Incompatible directions");
            connectionID = renderer.NewConnection();
            avTransportID = 0;
            rcsID = 0;
        }
    }

    public class RenderingControlClass
    {
        internal RendererState Renderer { get; set; }

        public void Advise(int InstanceID, IEventSink2 pSubscriber)
        {
            State(InstanceID, RendererState.Master).AdviseRendering(pSubscriber);
        }

        public void Unadvise(int InstanceID, IEventSink2 pSubscriber)
        {
            State(InstanceID, RendererState.Master).UnadviseRendering(pSubscriber);
        }

        public void GetMute(uint InstanceID, string Channel, ref bool pCurrentMute)
        {
            pCurrentMute = State(InstanceID, Channel).Mute;
        }

        public void SetMute(uint InstanceID, string Channel, bool DesiredMute)
        {
            State(InstanceID, Channel).SetMute(DesiredMute);
        }

        public void GetVolume(uint InstanceID, string Channel, ref ushort pCurrentVolume)
        {
            pCurrentVolume = State(InstanceID, Channel).Volume;
        }

        public void SetVolume(uint InstanceID, string Channel, ushort DesiredVolume)
        {
            State(InstanceID, Channel).SetVolume(DesiredVolume);
        }

        private RendererState State(long instanceId, string channel)
        {
            if (Renderer == null)
                throw Faults.NotInitialised("RenderingControl");
            RendererState.CheckInstance(instanceId);
            if (channel != RendererState.Master)
                throw Faults.Device(402, "Invalid Args");
            return Renderer;
        }
    }

    /// <summary>
    /// The AVTransport service: one track at a time, played from the network. Recording, play
    /// modes other than NORMAL and a next URI are not implemented, as the state variables say.
    /// </summary>
    public class AVTransportClass : AVTransport
    {
        private const string NotImplemented = "NOT_IMPLEMENTED";
        private string lastSeekMode = "REL_TIME";
        private string lastSeekTarget = "0:00:00";

        internal RendererState Renderer { get; set; }

        public void Advise(int InstanceID, IEventSink2 pSubscriber)
        {
            State(InstanceID).AdviseTransport(pSubscriber);
        }

        public void Unadvise(int InstanceID, IEventSink2 pSubscriber)
        {
            State(InstanceID).UnadviseTransport(pSubscriber);
        }

        public void Advise(IUPnPEventSink pesSubscriber)
        {
            throw new COMException("Events go to IEventSink2 subscribers.", unchecked((int)0x80004001));
        }

        public void Unadvise(IUPnPEventSink pesSubscriber)
        {
            throw new COMException("Events go to IEventSink2 subscribers.", unchecked((int)0x80004001));
        }

        public string AVTransportURI => Read().Uri;
        public string AVTransportURIMetaData => Read().Metadata;
        public uint A_ARG_TYPE_InstanceID => 0;
        public string A_ARG_TYPE_SeekMode => lastSeekMode;
        public string A_ARG_TYPE_SeekTarget => lastSeekTarget;
        public int AbsoluteCounterPosition => int.MaxValue;
        public string AbsoluteTimePosition => RendererState.Time(Read().Position);
        public string CurrentMediaDuration => RendererState.Time(Read().Duration);
        public string CurrentPlayMode => "NORMAL";
        public string CurrentRecordQualityMode => NotImplemented;
        public uint CurrentTrack => Read().HasMedia ? 1u : 0u;
        public string CurrentTrackDuration => RendererState.Time(Read().Duration);
        public string CurrentTrackMetaData => Read().Metadata;
        public string CurrentTrackURI => Read().Uri;
        public string CurrentTransportActions => Read().Actions;
        public string NextAVTransportURI => NotImplemented;
        public string NextAVTransportURIMetaData => NotImplemented;
        public uint NumberOfTracks => Read().HasMedia ? 1u : 0u;
        public string PlaybackStorageMedium => Read().HasMedia ? "NETWORK" : "NONE";
        public string PossiblePlaybackStorageMedia => "NETWORK";
        public string PossibleRecordQualityModes => NotImplemented;
        public string PossibleRecordStorageMedia => NotImplemented;
        public string RecordMediumWriteStatus => NotImplemented;
        public string RecordStorageMedium => NotImplemented;
        public int RelativeCounterPosition => int.MaxValue;
        public string RelativeTimePosition => RendererState.Time(Read().Position);
        public string TransportPlaySpeed => "1";
        public string TransportState => Read().State;
        public string TransportStatus => "OK";

        /// <summary>
        /// The evented variables of instance 0, as a LastChange event carries them.
        /// </summary>
        public string LastChange
        {
            get
            {
                RendererState.Reading now = Read();
                XNamespace avt = "urn:schemas-upnp-org:metadata-1-0/AVT/";
                return new XElement(avt + "Event", new XElement(avt + "InstanceID", new XAttribute("val", 0),
                    new XElement(avt + "TransportState", new XAttribute("val", now.State)),
                    new XElement(avt + "CurrentTransportActions", new XAttribute("val", now.Actions)),
                    new XElement(avt + "AVTransportURI", new XAttribute("val", now.Uri)),
                    new XElement(avt + "CurrentTrackDuration", new XAttribute("val", RendererState.Time(now.Duration))))).ToString(SaveOptions.DisableFormatting);
            }
        }

        public void GetCurrentTransportActions(uint InstanceID, ref string pActions)
        {
            pActions = Read(InstanceID).Actions;
        }

        public void GetDeviceCapabilities(uint InstanceID, ref string pPlayMedia, ref string pRecMedia, ref string pRecQualityModes)
        {
            State(InstanceID);
            pPlayMedia = "NETWORK";
            pRecMedia = NotImplemented;
            pRecQualityModes = NotImplemented;
        }

        public void GetMediaInfo(uint InstanceID, ref uint pNrTracks, ref string pMediaDuration, ref string pCurrentURI, ref string pCurrentURIMetaData, ref string pNextURI, ref string pNextURIMetaData, ref string pPlayMedium, ref string pRecordMedium, ref string pWriteStatus)
        {
            RendererState.Reading now = Read(InstanceID);
            pNrTracks = now.HasMedia ? 1u : 0u;
            pMediaDuration = RendererState.Time(now.Duration);
            pCurrentURI = now.Uri;
            pCurrentURIMetaData = now.Metadata;
            pNextURI = NotImplemented;
            pNextURIMetaData = NotImplemented;
            pPlayMedium = now.HasMedia ? "NETWORK" : "NONE";
            pRecordMedium = NotImplemented;
            pWriteStatus = NotImplemented;
        }

        public void GetPositionInfo(uint InstanceID, ref uint pTrack, ref string pTrackDuration, ref string pTrackMetaData, ref string pTrackURI, ref string pRelTime, ref string pAbsTime, ref int pRelCount, ref int pAbsCount)
        {
            RendererState.Reading now = Read(InstanceID);
            pTrack = now.HasMedia ? 1u : 0u;
            pTrackDuration = RendererState.Time(now.Duration);
            pTrackMetaData = now.Metadata;
            pTrackURI = now.Uri;
            pRelTime = RendererState.Time(now.Position);
            pAbsTime = pRelTime;
            pRelCount = int.MaxValue;
            pAbsCount = int.MaxValue;
        }

        public void GetTransportInfo(uint InstanceID, ref string pCurrentTransportState, ref string pCurrentTransportStatus, ref string pCurrentSpeed)
        {
            pCurrentTransportState = Read(InstanceID).State;
            pCurrentTransportStatus = "OK";
            pCurrentSpeed = "1";
        }

        public void GetTransportSettings(uint InstanceID, ref string pPlayMode, ref string pRecQualityMode)
        {
            State(InstanceID);
            pPlayMode = "NORMAL";
            pRecQualityMode = NotImplemented;
        }

        public void SetAVTransportURI(uint InstanceID, string CurrentURI, string CurrentURIMetaData)
        {
            State(InstanceID).SetTransportUri(CurrentURI, CurrentURIMetaData);
        }

        public void Play(uint InstanceID, string Speed)
        {
            State(InstanceID).Play(Speed);
        }

        public void Pause(uint InstanceID)
        {
            State(InstanceID).Pause();
        }

        public void Stop(uint InstanceID)
        {
            State(InstanceID).Stop();
        }

        public void Seek(uint InstanceID, string Unit, string Target)
        {
            State(InstanceID).Seek(Unit, Target);
            lastSeekMode = Unit;
            lastSeekTarget = Target;
        }

        /// <summary>
        /// The transport holds one track, so there is no next or previous one.
        /// </summary>
        public void Next(uint InstanceID)
        {
            State(InstanceID);
            throw Faults.Device(711, "Illegal seek target");
        }

        public void Previous(uint InstanceID)
        {
            State(InstanceID);
            throw Faults.Device(711, "Illegal seek target");
        }

        public void SetPlayMode(uint InstanceID, string NewPlayMode)
        {
            State(InstanceID);
            if (NewPlayMode != "NORMAL")
                throw Faults.Device(712, "Play mode not supported");
        }

        public void Record(uint InstanceID)
        {
            State(InstanceID);
            throw Faults.Device(401, "Invalid Action");
        }

        public void SetRecordQualityMode(uint InstanceID, string NewRecordQualityMode)
        {
            State(InstanceID);
            throw Faults.Device(401, "Invalid Action");
        }

        public void SetNextAVTransportURI(uint InstanceID, string NextURI, string NextURIMetaData)
        {
            State(InstanceID);
            throw Faults.Device(401, "Invalid Action");
        }

        private RendererState.Reading Read(uint instanceId = 0)
        {
            return State(instanceId).Read();
        }

        private RendererState State(long instanceId)
        {
            if (Renderer == null)
                throw Faults.NotInitialised("AVTransport");
            RendererState.CheckInstance(instanceId);
            return Renderer;
        }
    }
}
