/*
 * Wraps a toolkit AVTransportClass object behind the AVTransport interface so that calls can be
 * written to a debug log. Every member forwards to the wrapped object, and some of them also send
 * a one-line summary through LogAction to the file logger. Getters log before they read. Commands
 * and queries log after the wrapped call returns, so the record shows the values that came back in
 * the ref parameters. Calls made directly on the object from the Transport property skip this
 * logging.
 */
using System.Text;
using MediaController.Utils;
using UPNPAVTOOLKITlib;
using System;

namespace MediaController.MediaRenderer
{
    /// <summary>
    /// To simplify logging
    /// </summary>
    public class TransportHelper : AVTransport
    {
        #region Fields (2) 

        /// <summary>
        /// The wrapped transport that every member delegates to. It is set once in the constructor
        /// and never replaced.
        /// </summary>
        AVTransportClass _transport;
        /// <summary>
        /// Log sink that LogAction writes to. It is taken from FileLogger.Instance when the helper
        /// is built.
        /// </summary>
        MediaController.Utils.ILog logger;

        #endregion Fields 

        #region Properties (3) 

        /// <summary>
        /// Gives callers the raw transport. Anything called through it is not logged by this
        /// helper.
        /// </summary>
        public AVTransportClass Transport
        {
            get { return _transport; }
        }
        static public bool LoggingOn { get; set; }

        #endregion Properties 

        #region Constructors (1) 

        /// <summary>
        /// The transport passed in is stored as given with no null check, so a null here only fails
        /// later, on the first forwarded call.
        /// </summary>
        public TransportHelper(AVTransportClass transport)
        {
            _transport = transport;
            logger = FileLogger.Instance;
        }

        #endregion Constructors 

        #region Methods (55) 

        // Public Methods (55) 

        public void Advise(int InstanceID, IEventSink2 pSubscriber)
        {
// This overload and Unadvise log before forwarding. An entry is therefore written even when the
// subscription call then throws.
LogAction("Advise", InstanceID, pSubscriber);
            _transport.Advise(InstanceID, pSubscriber);
        }

        public void Unadvise(int InstanceID, IEventSink2 pSubscriber)
        {
LogAction("Unadvise", InstanceID, pSubscriber);
            _transport.Unadvise(InstanceID, pSubscriber);
        }

        public void Advise(IUPnPEventSink pesSubscriber)
        {
// Only the action name is logged here, because LogAction gets no arguments for the sink.
LogAction("Advise");
            _transport.Advise(pesSubscriber);
        }

        public void Unadvise(IUPnPEventSink pesSubscriber)
        {
LogAction("Unadvise");
            _transport.Unadvise(pesSubscriber);
        }

        public string AVTransportURI
        {
            get
            {
// The getters that log do so before the read. This pattern repeats for the URI, argument-type,
// LastChange, track-count and state properties.
LogAction("AVTransportURI");
                return _transport.AVTransportURI;
            }
        }

        public string AVTransportURIMetaData
        {
            get 
            {
LogAction("AVTransportURIMetaData");
                return _transport.AVTransportURIMetaData;
            }
        }

        public uint A_ARG_TYPE_InstanceID
        {
            get 
            {
LogAction("A_ARG_TYPE_InstanceID");
                return _transport.A_ARG_TYPE_InstanceID;
            }
        }

        public string A_ARG_TYPE_SeekMode
        {
            get 
            {
LogAction("A_ARG_TYPE_SeekMode");
                return _transport.A_ARG_TYPE_SeekMode;
            }
        }

        public string A_ARG_TYPE_SeekTarget
        {
            get 
            {
LogAction("A_ARG_TYPE_SeekTarget");
                return _transport.A_ARG_TYPE_SeekTarget;
            }
        }

        public int AbsoluteCounterPosition
        {
            get
            {
                // Position, duration, track and storage getters like this one forward without
                // logging. Polling them adds nothing to the log.
                return _transport.AbsoluteCounterPosition;
            }
        }

        public string AbsoluteTimePosition
        {
            get
            {
                return _transport.AbsoluteTimePosition;
            }
        }

        public string CurrentMediaDuration
        {
            get
            {
                return _transport.CurrentMediaDuration;
            }
        }

        public string CurrentPlayMode
        {
            get
            {
                return _transport.CurrentPlayMode;
            }
        }

        public string CurrentRecordQualityMode
        {
            get
            {
                return _transport.CurrentRecordQualityMode;
            }
        }

        public uint CurrentTrack
        {
            get
            {
                return _transport.CurrentTrack;
            }
        }

        public string CurrentTrackDuration
        {
            get
            {
                return _transport.CurrentTrackDuration;
            }
        }

        public string CurrentTrackMetaData
        {
            get
            {
                return _transport.CurrentTrackMetaData;
            }
        }

        public string CurrentTrackURI
        {
            get
            {
                return _transport.CurrentTrackURI;
            }
        }

        public string CurrentTransportActions
        {
            get
            {
                return _transport.CurrentTransportActions;
            }
        }

        public void GetCurrentTransportActions(uint InstanceID, ref string pActions)
        {
            // The wrapped call runs first so that pActions holds the returned value when it is
            // logged. If the call throws, no entry is written.
            _transport.GetCurrentTransportActions(InstanceID, ref pActions);
LogAction("GetCurrentTransportActions", InstanceID, pActions);
        }

        public void GetDeviceCapabilities(uint InstanceID, ref string pPlayMedia, ref string pRecMedia, ref string pRecQualityModes)
        {
            _transport.GetDeviceCapabilities(InstanceID, ref pPlayMedia, ref pRecMedia, ref pRecQualityModes);
// Only the three returned capability strings are logged here, not the instance id.
LogAction("GetDeviceCapabilities", pPlayMedia, pRecMedia, pRecQualityModes);
        }

        public void GetMediaInfo(uint InstanceID, ref uint pNrTracks, ref string pMediaDuration, ref string pCurrentURI, ref string pCurrentURIMetaData, ref string pNextURI, ref string pNextURIMetaData, ref string pPlayMedium, ref string pRecordMedium, ref string pWriteStatus)
        {
            _transport.GetMediaInfo(InstanceID, ref pNrTracks, ref pMediaDuration, ref pCurrentURI, ref pCurrentURIMetaData, ref pNextURI, ref pNextURIMetaData, ref pPlayMedium, ref pRecordMedium, ref pWriteStatus);
// Long strings such as the metadata are cut to 10 characters each by LogAction, so this entry
// shows only the start of each field.
LogAction("GetMediaInfo", InstanceID, pNrTracks, pMediaDuration, pCurrentURI, pCurrentURIMetaData, pNextURI, pNextURIMetaData, pPlayMedium, pRecordMedium, pWriteStatus);
        }

        public void GetPositionInfo(uint InstanceID, ref uint pTrack, ref string pTrackDuration, ref string pTrackMetaData, ref string pTrackURI, ref string pRelTime, ref string pAbsTime, ref int pRelCount, ref int pAbsCount)
        {
            _transport.GetPositionInfo(InstanceID, ref pTrack, ref pTrackDuration, ref pTrackMetaData, ref pTrackURI, ref pRelTime, ref pAbsTime, ref pRelCount, ref pAbsCount);
LogAction("GetPositionInfo", InstanceID, pTrack, pTrackDuration, pTrackMetaData, pTrackURI, pRelTime, pAbsTime, pRelCount, pAbsCount);
        }

        public void GetTransportInfo(uint InstanceID, ref string pCurrentTransportState, ref string pCurrentTransportStatus, ref string pCurrentSpeed)
        {
            _transport.GetTransportInfo(InstanceID, ref pCurrentTransportState, ref pCurrentTransportStatus, ref pCurrentSpeed);
LogAction("GetTransportInfo", InstanceID, pCurrentTransportState, pCurrentTransportStatus, pCurrentSpeed);
        }

        public void GetTransportSettings(uint InstanceID, ref string pPlayMode, ref string pRecQualityMode)
        {
            _transport.GetTransportSettings(InstanceID, ref pPlayMode, ref pRecQualityMode);
LogAction("GetTransportSettings", InstanceID, pPlayMode, pRecQualityMode);
        }

        public string LastChange
        {
            get
            {
LogAction("LastChange");
                return _transport.LastChange;
            }
        }

        public void Next(uint InstanceID)
        {
            // Transport commands log after forwarding, so each entry records a command that
            // returned without throwing.
            _transport.Next(InstanceID);
LogAction("Next", InstanceID);
        }

        public string NextAVTransportURI
        {
            get
            {
LogAction("NextAVTransportURI");
                return _transport.NextAVTransportURI;
            }
        }

        public string NextAVTransportURIMetaData
        {
            get
            {
LogAction("NextAVTransportURIMetaData");
                return _transport.NextAVTransportURIMetaData;
            }
        }

        public uint NumberOfTracks
        {
            get
            {
LogAction("NumberOfTracks");
                return _transport.NumberOfTracks;
            }
        }

        public void Pause(uint InstanceID)
        {
            _transport.Pause(InstanceID);
LogAction("Pause", InstanceID);
        }

        public void Play(uint InstanceID, string Speed)
        {
            _transport.Play(InstanceID, Speed);
// As an example, Play(0, "1") produces the body "Play01", because LogAction joins its arguments
// with no separator.
LogAction("Play", InstanceID, Speed);
        }

        public string PlaybackStorageMedium
        {
            get
            {
                return _transport.PlaybackStorageMedium;
            }
        }

        public string PossiblePlaybackStorageMedia
        {
            get
            {
                return _transport.PossiblePlaybackStorageMedia;
            }
        }

        public string PossibleRecordQualityModes
        {
            get
            {
                return _transport.PossibleRecordQualityModes;
            }
        }

        public string PossibleRecordStorageMedia
        {
            get
            {
                return _transport.PossibleRecordStorageMedia;
            }
        }

        public void Previous(uint InstanceID)
        {
            _transport.Previous(InstanceID);
LogAction("Previous", InstanceID);
        }

        public void Record(uint InstanceID)
        {
            // Record forwards without logging. SetNextAVTransportURI and SetRecordQualityMode
            // below do the same.
            _transport.Record(InstanceID);
        }

        public string RecordMediumWriteStatus
        {
            get
            {
                return _transport.RecordMediumWriteStatus;
            }
        }

        public string RecordStorageMedium
        {
            get
            {
                return _transport.RecordStorageMedium;
            }
        }

        public int RelativeCounterPosition
        {
            get
            {
                return _transport.RelativeCounterPosition;
            }
        }

        public string RelativeTimePosition
        {
            get
            {
                return _transport.RelativeTimePosition;
            }
        }

        public void Seek(uint InstanceID, string Unit, string Target)
        {
            _transport.Seek(InstanceID, Unit, Target);
// Unit and Target are logged as given, each cut to 10 characters.
LogAction("Seek", InstanceID, Unit, Target);
        }

        public void SetAVTransportURI(uint InstanceID, string CurrentURI, string CurrentURIMetaData)
        {
            _transport.SetAVTransportURI(InstanceID, CurrentURI, CurrentURIMetaData);
// A long URI is cut to its first 10 characters in the log. Entries for different URIs with a
// shared prefix can therefore look the same.
LogAction("SetAVTransportURI", InstanceID, CurrentURI, CurrentURIMetaData);
        }

        public void SetNextAVTransportURI(uint InstanceID, string NextURI, string NextURIMetaData)
        {
            _transport.SetNextAVTransportURI(InstanceID, NextURI, NextURIMetaData);
        }

        public void SetPlayMode(uint InstanceID, string NewPlayMode)
        {
            _transport.SetPlayMode(InstanceID, NewPlayMode);
LogAction("SetPlayMode", InstanceID, NewPlayMode);
        }

        public void SetRecordQualityMode(uint InstanceID, string NewRecordQualityMode)
        {
            _transport.SetRecordQualityMode(InstanceID, NewRecordQualityMode);
        }

        public void Stop(uint InstanceID)
        {
            _transport.Stop(InstanceID);
LogAction("Stop", InstanceID);
        }

        public string TransportPlaySpeed
        {
            get
            {
                return _transport.TransportPlaySpeed;
            }
        }

        public string TransportState
        {
            get
            {
// TransportState and TransportStatus log on every read, so a UI that polls them adds one entry per
// poll.
LogAction("TransportState");
                return _transport.TransportState;
            }
        }

        public string TransportStatus
        {
            get
            {
LogAction("TransportStatus");
                return _transport.TransportStatus;
            }
        }

        // Private Methods (1) 

        private void LogAction(string action, params object[] args)
        {
            // Builds "(time,ActionArgs...)" and sends it at DEBUG level with the prefix "Action:
            // ".
            StringBuilder sb = new StringBuilder();
            sb.Append("(");
            // DateTime.Now is formatted with the current culture, so the timestamp text depends on
            // the machine's settings.
            sb.Append(System.DateTime.Now + ",");
            sb.Append(action);
            foreach (object arg in args)
            {
                // A null argument shows up as nothing rather than as the text "null".
                string val = arg == null ? string.Empty : arg.ToString();
                if (val.Length > 10)
                    val = val.Substring(0, 10);
                // Values are appended with no separator, so neighbouring arguments run together in
                // the output.
                sb.Append(val);
            }
            sb.Append(")");
            logger.Log(LogLevel.DEBUG, "Action: ", sb.ToString());
        }

        #endregion Methods 
    }
}
