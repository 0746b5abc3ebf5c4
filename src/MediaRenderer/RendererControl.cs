/*
 * Drives one UPnP AV media renderer through the toolkit's connection manager, rendering control
 * and AV transport COM classes, with the transport wrapped in TransportHelper. Play, Pause, Stop,
 * Resume and Seek each start the same way: they probe the device with a TCP connect, re-subscribe
 * to events, and call Init if needed. They then read the renderer's transport state before sending
 * the command. The fields isInit, connID, the two instance ids, eventsAttached and lastProtocol
 * are shared by all of these paths. A connID below zero means PrepareForConnection must run again
 * before the instance ids can be used. Events arriving through the IEventSink2 callbacks go
 * through StateChanged and are passed on to Renderer.Update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MediaController.Common;
using MediaController.Utils;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Xml;
using System.Threading;
using System.Net.Sockets;
using MediaController.MediaServer;
using System.Runtime.InteropServices;
using UPNPLib;

namespace MediaController.MediaRenderer
{
    /// <summary>
    /// Serves as its own toolkit event sink: once Advise has been called on both services, they
    /// call back the OnStateChanged methods at the end of this class.
    /// </summary>
    class RendererControl : IDisposable, UPNPAVTOOLKITlib.IEventSink2
    {
        /// <summary>
        /// Filled by PrepareForConnection. A value of -1 means there is no usable transport, and
        /// GetStateFromRenderer and CanResume both check for it.
        /// </summary>
        private int transportInstanceId = -1;
        /// <summary>
        /// Filled by the same PrepareForConnection call. It is used for volume, mute and
        /// Advise/Unadvise on the rendering control.
        /// </summary>
        private int rendererInstanceId = -1;
        /// <summary>
        /// Set once by Dispose. After that, Init creates nothing, so a later Play, Pause or Stop
        /// returns false.
        /// </summary>
        private bool disposed;
        /// <summary>
        /// Becomes true only when connectionManager.Init succeeds, and is cleared by Dispose. Every
        /// public operation checks it first.
        /// </summary>
        private bool isInit;
        /// <summary>
        /// A value below zero tells Play and ReattachEvents to call PrepareForConnection again.
        /// Stop, DetachEvents and a failed device probe reset it to -1.
        /// </summary>
        private int connID = -1;
        /// <summary>
        /// The item most recently passed to Play. Play compares against it to choose between
        /// resuming and starting fresh.
        /// </summary>
        private PlayListItem currentItem;
        /// <summary>
        /// The upper-cased transport state from the last GetStateFromRenderer call. It is set to
        /// "STOPPED" whenever the state cannot be read.
        /// </summary>
        private string currentState;
        /// <summary>
        /// Duration of the resolution last sent to the renderer. GetCurrentTrackPosition uses it
        /// when the renderer reports a zero length.
        /// </summary>
        private TimeSpan currentTrackDuration;
        /// <summary>
        /// True between Advise and Unadvise on both services. It keeps Advise and Unadvise from
        /// being issued twice.
        /// </summary>
        private bool eventsAttached;
        /// <summary>
        /// The protocolInfo of the last resolution Play chose. Play compares it with the new one,
        /// and ReattachEvents passes it to PrepareForConnection. It is null until the first Play.
        /// </summary>
        private string lastProtocol;
        /// <summary>
        /// Placeholder instance. Init and ReattachEvents replace it with a fresh object before it
        /// is used.
        /// </summary>
        private UPNPAVTOOLKITlib.AVConnectionManagerClass connectionManager = new UPNPAVTOOLKITlib.AVConnectionManagerClass();
        private UPNPAVTOOLKITlib.RenderingControlClass rendererClass = new UPNPAVTOOLKITlib.RenderingControlClass();
        /// <summary>
        /// Wraps the AV transport object. Init replaces it, and a failed device probe sets it to
        /// null.
        /// </summary>
        private TransportHelper transport;
        /// <summary>
        /// Starts as "" (set in the constructor). Afterwards it changes only when a TransportState
        /// event reaches StateChanged.
        /// </summary>
        private ModeratedPropertySink<string> transportState = new ModeratedPropertySink<string>(1000);
        private ILog Logger;
        private Renderer renderer;

        /// <summary>
        /// Only builds the helper objects. isInit stays false, so the first Play, Pause, Stop or
        /// Resume calls Init with the item's server.
        /// </summary>
        public RendererControl(Renderer renderer)
        {
            Logger = FileLogger.Instance;
            this.renderer = renderer;
            this.transport = new TransportHelper(new UPNPAVTOOLKITlib.AVTransportClass());
            transportState.SetValue("");
        }

        /// <summary>
        /// True when the state is unknown (empty), IDLE, NO_MEDIA_PRESENT or STOPPED. Any other
        /// state, such as PLAYING or TRANSITIONING, gives false.
        /// </summary>
        private bool CanPlay
        {
            get
            {
                if (!isInit) // Cant play if wasn't ever initted
                    return false;
                if (currentItem == null) // what do you want me to play?
                    return false;
                // Each Can property queries the renderer again, so reading two of them costs two
                // round trips.
                GetStateFromRenderer();
                // For example, if the state could not be read, GetStateFromRenderer has stored
                // "STOPPED", and the result is true.
                if (string.IsNullOrEmpty(currentState)) // don't know, go ahead
                    return true;
                else if (currentState.Equals("IDLE")) // still idle?
                    return true;
                else if (currentState.Equals("NO_MEDIA_PRESENT")) // are we playing no media?
                    return true;
                else if (currentState.Equals("STOPPED")) // stopped
                    return true;
                return false;
            }
        }

        /// <summary>
        /// True for every state except IDLE and STOPPED. For example, PAUSED_PLAYBACK,
        /// TRANSITIONING and NO_MEDIA_PRESENT all allow a Stop.
        /// </summary>
        private bool CanStop
        {
            get
            {
                if (!isInit) // Cant play if wasn't ever initted
                    return false;
                if (currentItem == null) // what do you want me to play?
                    return false;
                GetStateFromRenderer();
                if (currentState.Equals("IDLE")) // still idle?
                    return false;
                else if (currentState.Equals("STOPPED")) // stopped
                    return false;
                return true;
            }
        }

        /// <summary>
        /// Only a renderer currently reporting PLAYING can be paused.
        /// </summary>
        private bool CanPause
        {
            get
            {
                if (!isInit) // Cant play if wasn't ever initted
                    return false;
                if (currentItem == null) // what do you want me to play?
                    return false;
                GetStateFromRenderer();
                if (currentState.Equals("PLAYING")) // are we playing something?
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Unlike the other checks, this also requires a prepared transport instance. After
        /// DetachEvents sets it to -1, resuming is refused until a new connection is prepared.
        /// </summary>
        private bool CanResume
        {
            get
            {
                if (!isInit) // Cant play if wasn't ever initted
                    return false;
                if (currentItem == null) // what do you want me to play?
                    return false;
                if (transportInstanceId == -1)
                {
                    return false;
                }
                else
                {
                    GetStateFromRenderer();

                    if (currentState.Equals("PAUSED_PLAYBACK")) // are we paused?
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Refreshes the state, then maps the renderer's strings onto PlayState. IDLE, an empty
        /// value and any unlisted string all become UnKnown.
        /// </summary>
        internal PlayState GetCurrentState()
        {
            GetStateFromRenderer();
            switch (currentState)
            {
                case "PLAYING":
                    return PlayState.Play;
                case "PAUSED_PLAYBACK":
                    return PlayState.Pause;
                case "STOPPED":
                    return PlayState.Stopped;
                case "TRANSITIONING":
                    return PlayState.Transitioning;
                case "NO_MEDIA_PRESENT":
                    return PlayState.NoMediaPresent;
                default:
                    return PlayState.UnKnown;
            }
        }

        // Should only be used for updating UI related only, don't use the result to implement actual behaviors
        public PlayListItemPosition GetCurrentTrackPosition(PlayListItem item)
        {
            // Holds the output values for GetPositionInfo. When not initialised, not playing or
            // paused, or when the call or parsing fails, the method returns a zero duration and
            // zero position.
            uint track = 0; 
            int absCount = 0; 
            int relCount = 0;
            string trackMetaData = "";
            string trackURI = "";
            string trackDuration = "";
            string trackRelativeTime = "";
            string trackAbsoulateTime = "";
            if (isInit)
            {
                try
                {
                    PlayState state = GetCurrentState();
                    // Position is only queried while playing or paused. In any other state the
                    // method falls through to the zero result.
                    if (state == PlayState.Play || state == PlayState.Pause)
                    {
                        /*RelCount and AbsCount are relative to object start (which may be movement oriented) and not the timeline itself */
                        transport.GetPositionInfo((uint)this.transportInstanceId, ref track, ref trackDuration, ref trackMetaData, ref trackURI, ref trackRelativeTime, ref trackAbsoulateTime, ref relCount, ref absCount);
                        // The renderer reports times as H:MM:SS. For example, "0:03:25" parses to
                        // 205 seconds. A string that is not a time throws FormatException, which
                        // is caught below and leads to the zero result.
                        TimeSpan trackLength = TimeSpan.Parse(trackDuration);
                        // For example, if the renderer reports "0:00:00", the length recorded by
                        // Play from the chosen resolution is used instead.
                        if (trackLength.TotalSeconds == 0) // invalid track duration
                            trackLength = currentTrackDuration;
                        // The position reported is the relative time within the track, paired with
                        // the length chosen above.
                        return new PlayListItemPosition(trackLength, TimeSpan.Parse(trackRelativeTime));
                    }
                }
                catch (SystemException e)
                {
                    // After logging, execution continues to the zero/zero result.
                    Logger.Log(LogLevel.CRITICAL, e);
                }
            }
            return new PlayListItemPosition(TimeSpan.Zero, TimeSpan.Zero);
        }

        // If the renderer was disconnected and we try use it as normal a system exception will be raised asking for Stop/Play prior to making calls.
        // This situation occurs when the device would disappear and reappears without triggering subscribe events. This handles the event notification.
        // In cases like this, turning off/on renderer service state would fix the problem but I'd rather do things on the backend in that case.
        private void VerifyDeviceAccessible()
        {
            // Checks that the renderer's description host accepts a TCP connection within one
            // second. On success it returns without doing anything else. On any failure it tears
            // down the event subscription and connection fields, then throws
            // StandardErrorException(Play). Callers catch this and return false.
            TcpClient objTcpClient = new TcpClient();
            try
            {
                // If InternalDevice does not implement IUPnPDeviceDocumentAccess, the cast throws,
                // and the catch below treats that the same as an unreachable device.
                IUPnPDeviceDocumentAccess docAccess = (UPNPLib.IUPnPDeviceDocumentAccess)renderer.InternalDevice;
                var url = new Uri(docAccess.GetDocumentURL());
                // The host and port come from the description URL. An http URL without a port
                // gives Uri.Port 80, so the probe goes to port 80.
                IAsyncResult result = objTcpClient.BeginConnect(url.Host, url.Port, null, null);
                WaitHandle wait = new AutoResetEvent(false);

                // Waits at most 1000 ms for the connect to complete.
                if (!result.AsyncWaitHandle.WaitOne(1000) || !result.IsCompleted)
                {
                    // This is thrown inside the try, so the catch below still runs the cleanup
                    // before throwing again.
                    throw new StandardErrorException(StandardError.Play); // Device is offline. Tell user to start/fix media renderer device
                }
                // A refused or failed connection throws here.
                objTcpClient.EndConnect(result);
            }
            catch (Exception)
            {
                // Nulling connectionManager makes the next ReattachEvents rebuild all the COM
                // objects, and resetting transportInstanceId makes GetStateFromRenderer report
                // STOPPED without a call. isInit stays true, so ReattachEvents is not skipped.
                if (eventsAttached)
                {
                    rendererClass.Unadvise(this.rendererInstanceId, this);
                    transport.Unadvise(this.transportInstanceId, this);
                    eventsAttached = false;
                    this.transport = null;
                    this.connectionManager = null;
                    this.connID = -1;
                    transportInstanceId = -1;
                }
                throw new StandardErrorException(StandardError.Play); // Device is offline. Tell user to start/fix media renderer device
            }
            finally
            {
                // The socket is closed on every path, including the throwing ones.
                objTcpClient.Close();
            }
        }

        /// <summary>
        /// Refreshes currentState from GetTransportInfo. Without initialisation or a transport
        /// instance, it reports STOPPED without any network call. A toolkit StandardErrorException
        /// is logged and becomes STOPPED. Any other SystemException first triggers
        /// VerifyDeviceAccessible. If the device is unreachable, that throws out of this method and
        /// the caller of the Can property receives the exception.
        /// </summary>
        private void GetStateFromRenderer()
        {
            if (!isInit || transportInstanceId == -1) // non functional transport due to failure to initialize
            {
                currentState = "STOPPED";
                return;
            }
            if (disposed) // already disposed
                return;
            // These locals receive the output values. The local named transportState here is
            // separate from the moderated sink field of the same name.
            string currentSpeeds = "", currentStatus = "", transportState = "";
            try
            {
                this.transport.GetTransportInfo((uint)this.transportInstanceId, ref transportState, ref currentStatus, ref currentSpeeds);
                // Upper-casing means a renderer reporting "Playing" still matches "PLAYING" in the
                // checks above.
                currentState = transportState.ToUpperInvariant();
            }
            catch (StandardErrorException e)
            {
                Logger.Log(LogLevel.CRITICAL, "GetStateFromRenderer error", e);
                currentState = "STOPPED";
            }
            catch (SystemException e)
            {
                VerifyDeviceAccessible();
                Logger.Log(LogLevel.CRITICAL, "GetStateFromRenderer error", e);
                currentState = "STOPPED";
            }
        }
        
        // According to specifications, the mute flag is turned off when the volume is modified and mute flag is turned on when the volume is set to 0.
        public bool SetMute(bool fMute)
        {
            // Sets mute on the Master channel. Returns false when not initialised or when the
            // toolkit call throws for any reason.
            if (isInit)
            {
                try
                {
                    this.rendererClass.SetMute((uint)rendererInstanceId, "Master", fMute);
                    return true;
                }
                catch
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns null when not initialised. A failed call returns false, so false can mean either
        /// "not muted" or "could not ask".
        /// </summary>
        public bool? GetMute() 
        {
            if (isInit)
            {
                try
                {
                    bool fMute = false;
                    this.rendererClass.GetMute((uint)rendererInstanceId, "Master", ref fMute);
                    return fMute;
                }
                catch
                {
                    return false;
                }
            }
            return null;
        }

        /// <summary>
        /// Casting to ushort truncates toward zero, so 42.9 is sent as 42. The volume is then read
        /// back but the value is discarded, so true only means both calls completed without
        /// throwing.
        /// </summary>
        public bool SetVolume(double volume)
        {
            if (isInit)
            {
                try
                {
                    UInt16 currentVolume = 0;
                    this.rendererClass.SetVolume((uint)this.rendererInstanceId, "Master", (ushort)volume);
                    this.rendererClass.GetVolume((uint)this.rendererInstanceId, "Master", ref currentVolume);
                    return true;
                }
                catch (SystemException e)
                {
                    Logger.Log(LogLevel.CRITICAL, "SetVolume error ", e);
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the Master volume widened from ushort. It returns -1 both when not initialised
        /// and when the call fails.
        /// </summary>
        public double GetVolume()
        {
            if (isInit)
            {
                try
                {
                    UInt16 currentVolume = 0;
                    this.rendererClass.GetVolume((uint)this.rendererInstanceId, "Master", ref currentVolume);
                    return currentVolume;
                }
                catch (SystemException e)
                {
                    Logger.Log(LogLevel.CRITICAL, "GetVolume error.", e);
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns only the sink half of the renderer's protocol list. There is no isInit check, so
        /// exceptions from the connection manager reach the caller.
        /// </summary>
        internal string GetProtocolSinkInfo()
        {
            string InSourceProtocol = "", InSinkProtocol = "";
            this.connectionManager.GetProtocolInfo(ref InSourceProtocol, ref InSinkProtocol);
            return InSinkProtocol;
        }

        /// <summary>
        /// Runs in this order: probe the device and re-subscribe, initialise if needed, resume if
        /// the same item is paused. Otherwise it picks a resolution, prepares a connection for its
        /// protocol, subscribes, stops current playback, fetches DIDL metadata, sets the transport
        /// URI (retrying once on a rebuilt connection), and starts playback at speed 1.
        /// </summary>
        public bool Play(PlayListItem item)
        {
            try
            {
                VerifyDeviceAccessible();
                // Does nothing before the first Init because isInit is false, so on the first Play
                // the connection is prepared further down instead.
                ReattachEvents(renderer, item.LibraryContainer.Server); // Should be intelligent to only retry if not attached 
            }
            catch
            {
                return false;
            }
            if (!isInit)
            {
                // Init sets isInit only when the toolkit accepts both devices, which the check
                // below relies on.
                Init(renderer, item.LibraryContainer.Server);
            }
            if (!isInit)  // renderer is not initted and will not play. 
            {
                return false; // user will see what happened.
            }
            try
            {
                // Both conditions must hold. A paused renderer given a different item goes on to a
                // fresh start, which stops it first.
                if (CanResume && item == currentItem) // is is paused and is the item the one we left off with?
                {
                    return Resume(item); // then resume where you left off
                }
                currentItem = item; // this is a fresh request so update to new item

                // Which resolution is chosen is decided by the renderer's ResolutionSelector.
                Resolution resToPlay = renderer.ResolutionSelector.GetBestResolution(renderer, item);
                Logger.Log(LogLevel.DEBUG, "Final Selected Resolution {0}\n", resToPlay.ToString());

                try
                {
                    // A connection prepared for another protocol, by ReattachEvents after a Stop or
                    // for the previous item, is dropped so that one for this protocol is prepared.
                    if (resToPlay.Protocol != lastProtocol)
                        DetachEvents();
                    // Recorded so that ReattachEvents prepares a later connection with this same
                    // protocol.
                    lastProtocol = resToPlay.Protocol;
                    // PrepareForConnection fills connID and both instance ids through ref. It is
                    // skipped while a connection for this protocol is still held.
                    if (connID < 0)
                        this.connectionManager.PrepareForConnection(resToPlay.Protocol, "", 0, "Input", ref connID, ref this.transportInstanceId, ref this.rendererInstanceId);
                    // Subscribing here routes later renderer events into StateChanged.
                    if (!eventsAttached)
                    {
                        this.rendererClass.Advise(this.rendererInstanceId, this);
                        this.transport.Advise(this.transportInstanceId, this);
                        eventsAttached = true;
                    }
                    try
                    {
                        // Stops any current playback before the new URI is set. A failure is only
                        // logged and does not stop the new item from being sent.
                        if (CanStop)
                        {
                            this.transport.Stop((uint)this.transportInstanceId);
                        }
                    }
                    catch (SystemException e)
                    {
                        Logger.Log(LogLevel.CRITICAL, "Play error", e);
                    }

                    string strMeta = "";
                    // A new content directory client is created for each Play and bound to the
                    // server device holding the item.
                    UPNPAVTOOLKITlib.ContentDirectoryClass cds = new UPNPAVTOOLKITlib.ContentDirectoryClass();
                    cds.Init(item.LibraryContainer.Server.InternalDevice);
                    // strMeta starts as the container's stored metadata and is passed by ref to
                    // Browse, which writes its result into it. If Browse throws, strMeta is
                    // cleared and the URI is set without metadata.
                    strMeta = item.LibraryContainer.Metadata;
                    uint numberReturned = 0, totalMatches = 0, updateId = 0;
                    try
                    {
                        // Requests metadata for the item's id with all properties ("*"), starting
                        // at index 0, one result, and no sort criteria.
                        cds.Browse(item.LibraryContainer.Id,
                                   "BrowseMetadata",
                                   "*",
                                   0, 1, "",
                                   ref strMeta, ref numberReturned, ref totalMatches, ref updateId);
                    }
                    catch
                    {
                        strMeta = "";
                    }
                    // On failure, the connection is dropped and prepared again through
                    // ReattachEvents, and the call is tried once more. A second failure makes Play
                    // return false.
                    if (!TrySetAVTransportURI(resToPlay, strMeta))
                    {
                        Logger.Log(LogLevel.CRITICAL, "SetAVTransport Retry");
                        DetachEvents();
                        ReattachEvents(renderer, item.LibraryContainer.Server);
                        if (!TrySetAVTransportURI(resToPlay, strMeta))
                            return false;
                    }

                    // Stored only after the URI is accepted, for GetCurrentTrackPosition's
                    // zero-length fallback.
                    this.currentTrackDuration = resToPlay.Duration;
                    // "1" is the normal playback speed.
                    this.transport.Play((uint)this.transportInstanceId, "1");
                    return true;
                }
                catch (SystemException e)
                {
                    Logger.Log(LogLevel.CRITICAL, "Play error", e);
                    // Any failure during setup drops the connection, so the next command prepares
                    // a new one.
                    DetachEvents();
                }
            }
            catch (SystemException)
            {
                // List probably changed if this occured but just to be on the safe side I'll catch exception in this thread anyways.
            }
            return false;
        }

        private bool TrySetAVTransportURI(Resolution resToPlay, string strMeta)
        {
            try
            {
                Logger.Log(LogLevel.INFO, "SetAVTransportURI {0}, {1}", resToPlay.Url.UrlCleanup(), strMeta.Replace("//127.0.0.1", "//" + renderer.NetworkInterfaceIPAddress));
                this.transport.SetAVTransportURI((uint)this.transportInstanceId, resToPlay.Url.UrlCleanup().ToString(), strMeta.Replace("//127.0.0.1", "//" + renderer.NetworkInterfaceIPAddress));
            }
            catch
            {
                Logger.Log(LogLevel.CRITICAL, "SetAVTransportURI using orgstring{0}", resToPlay.Url.OriginalString);
                try
                {
                    this.transport.SetAVTransportURI((uint)this.transportInstanceId, resToPlay.Url.OriginalString, strMeta.Replace("//127.0.0.1", "//" + renderer.NetworkInterfaceIPAddress));
                }
                catch (Exception)
                {
                    try
                    {
                        this.transport.SetAVTransportURI((uint)this.transportInstanceId, resToPlay.Url.UrlCleanup().ToString(), "");
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Uses the same probe, re-subscribe and Init steps as Play. It pauses only when the
        /// renderer reports PLAYING. A failed Pause drops the connection.
        /// </summary>
        public bool Pause(PlayListItem item)
        {
            try
            {
                VerifyDeviceAccessible();
                ReattachEvents(renderer, item.LibraryContainer.Server); // Should be intelligent to only retry if not attached 
            }
            catch
            {
                return false;
            }
            if (!isInit)
            {
                Init(renderer, item.LibraryContainer.Server);
            }
            if (!isInit)  // renderer is not initted and will not play. 
            {
                return false; // user will see what happened.
            }
            if (CanPause)
            {
                try
                {
                    this.transport.Pause((uint)this.transportInstanceId);
                    return true;
                }
                catch (SystemException e)
                {
                    Logger.Log(LogLevel.CRITICAL, "Pause error", e);
                    DetachEvents();
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Sends Stop without checking the state first. On success it unsubscribes and clears
        /// connID, so the next command prepares a new connection using lastProtocol.
        /// transportInstanceId is kept, unlike in DetachEvents.
        /// </summary>
        public bool Stop(PlayListItem item)
        {
            try
            {
                VerifyDeviceAccessible();
                ReattachEvents(renderer, item.LibraryContainer.Server);
            }
            catch
            {
                return false;
            }
            if (!isInit)
            {
                Init(renderer, item.LibraryContainer.Server);
            }
            if (!isInit)  // renderer is not initted and will not play. 
            {
                return false; // user will see what happened.
            }
            try
            {
                this.transport.Stop((uint)this.transportInstanceId);
                if (eventsAttached)
                {
                    connID = -1;
                    this.transport.Unadvise(this.transportInstanceId, this);
                    this.rendererClass.Unadvise(this.rendererInstanceId, this);
                    eventsAttached = false;
                }
                return true;
            }
            catch (SystemException e)
            {
                Logger.Log(LogLevel.CRITICAL, "Stop", e);
                DetachEvents();
            }
            return false;
        }

        /// <summary>
        /// Initialises before probing, which is the reverse of Play's order. When called from Play,
        /// the probe and re-subscribe therefore run a second time. It resumes only from
        /// PAUSED_PLAYBACK.
        /// </summary>
        public bool Resume(PlayListItem item)
        {
            if (!isInit)
            {
                Init(renderer, item.LibraryContainer.Server);
            }
            if (!isInit)  // renderer is not initted and will not play. 
            {
                return false; // user will see what happened.
            }
            try
            {
                VerifyDeviceAccessible();
                ReattachEvents(renderer, item.LibraryContainer.Server);
            }
            catch
            {
                return false;
            }
            if (CanResume)
            {
                try
                {
                    // For example, if the item was saved at 0:01:30 and the renderer reports
                    // 0:01:28, playback restarts and is then moved to 00:01:30. Seek's result is
                    // not checked.
                    TimeSpan elapsedTime = item.CurrentPosition.Position;
                    PlayListItemPosition currentPosition = GetCurrentTrackPosition(item);
                    if (currentPosition.Position != elapsedTime)
                    {
                        this.transport.Play((uint)this.transportInstanceId, "1");
                        Seek(item, elapsedTime);
                    }
                    else
                    {
                        transport.Play((uint)transportInstanceId, "1");
                    }
                    
                    return true;
                }
                catch (SystemException e)
                {
                    Logger.Log(LogLevel.CRITICAL, "Resume error", e);
                    DetachEvents();
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Seeks only when all of these hold: the media duration is nonzero, the renderer is
        /// PLAYING, "Seek" is among its current transport actions, and the target is before the
        /// track's end. Otherwise it returns false.
        /// </summary>
        public bool Seek(PlayListItem item, TimeSpan position)
        {
            if (isInit)
            {
                try
                {
                    VerifyDeviceAccessible();
                    ReattachEvents(renderer, item.LibraryContainer.Server);
                }
                catch
                {
                    return false;
                }

                try
                {
                    uint numTracks = 0;
                    string writeStatus = "", mediaDuration = "", playMedium = "", recordMedium = "", currentURI = "", currentURIMetadata = "", nextURI = "", nextURIMetadata = "";
                    this.transport.GetMediaInfo((uint)this.transportInstanceId, ref numTracks, ref mediaDuration, ref currentURI, ref currentURIMetadata, ref nextURI, ref nextURIMetadata, ref playMedium, ref recordMedium, ref writeStatus);
                    // A duration of "0:00:00" refuses the seek. A value that is not a time throws
                    // FormatException, which is logged below.
                    if (TimeSpan.Parse(mediaDuration).TotalSeconds == 0)
                        return false;

                    PlayState playState = GetCurrentState();
                    if (playState == PlayState.Play)
                    {
                        string IN_AVTActions = "";
                        int i = 1;
                        // With i starting at 1, the loop body runs exactly once: 1 > 0 passes, i
                        // becomes 0, and the next test fails. So there is at most one 500 ms sleep
                        // and no second query.
                        while (i-- > 0)
                        {
                            this.transport.GetCurrentTransportActions((uint)this.transportInstanceId, ref IN_AVTActions);
                            // Wait 1/2 a second in case the device was just initted.
                            if (IN_AVTActions.Contains("Seek"))
                                break;
                            Thread.Sleep(500);
                        }
                        // Checked again because the loop can end without breaking.
                        if (IN_AVTActions.Contains("Seek"))
                        {
                            PlayListItemPosition currentPosition = GetCurrentTrackPosition(item);
                            // The track length comes from GetCurrentTrackPosition, including its
                            // fallback. A target equal to or past the end returns false.
                            if (position < currentPosition.Duration)
                            {
                                // REL_TIME is sent as hh:mm:ss, so fractions of a second are
                                // dropped. For example, 1 h 2 min 3.7 s becomes "01:02:03".
                                this.transport.Seek((uint)this.transportInstanceId, "REL_TIME", string.Format("{0:D2}:{1:D2}:{2:D2}", position.Hours, position.Minutes, position.Seconds));
                                return true;
                            }
                        }
                    }
                }
                catch (SystemException e)
                {
                    Logger.Log(LogLevel.CRITICAL, "Seek error", e);
                }
            }
            return false;
        }

        /// <summary>
        /// Builds fresh COM objects and binds the connection manager to the renderer and server
        /// devices. It does not prepare a connection; Play and ReattachEvents do that. On failure
        /// it releases whatever was created and nulls the three fields, and isInit is left
        /// unchanged.
        /// </summary>
        public void Init(Renderer renderer, Server server)
        {
            try
            {
                if (!disposed)
                {
                    this.connectionManager = new UPNPAVTOOLKITlib.AVConnectionManagerClass();
                    this.rendererClass = new UPNPAVTOOLKITlib.RenderingControlClass();
                    var transportClass = new UPNPAVTOOLKITlib.AVTransportClass();
                    transport = new TransportHelper(transportClass);
                    this.connectionManager.Init(renderer.InternalDevice, server.InternalDevice, transportClass, this.rendererClass);
                    isInit = true;
                }
            }
            catch (SystemException e)
            {
                Logger.Log(LogLevel.CRITICAL, "Init error: ", e);
                if (transport != null && Marshal.IsComObject(transport.Transport))
                    Marshal.ReleaseComObject(transport.Transport);
                if (rendererClass != null && Marshal.IsComObject(rendererClass))
                    Marshal.ReleaseComObject(rendererClass);
                if (connectionManager != null && Marshal.IsComObject(connectionManager))
                    Marshal.ReleaseComObject(connectionManager);
                
                transport = null;
                rendererClass = null;
                connectionManager = null;
            }
        }

        /// <summary>
        /// Unsubscribes both services and clears connID and transportInstanceId, so the next Play
        /// or ReattachEvents prepares a new connection. It does nothing when not subscribed.
        /// </summary>
        public void DetachEvents()
        {
            if (eventsAttached)
            {
                this.rendererClass.Unadvise(this.rendererInstanceId, this);
                this.transport.Unadvise(this.transportInstanceId, this);
                eventsAttached = false;
                connID = -1;
                transportInstanceId = -1;
            }
        }

        /// <summary>
        /// Runs only when initialised and not subscribed. If there is no connection, it first
        /// rebuilds the COM objects (if a failed probe nulled them), then prepares a connection
        /// with lastProtocol. It subscribes and pushes the freshly read state to the renderer. If
        /// rebuilding fails it returns silently, leaving eventsAttached false. Exceptions from
        /// PrepareForConnection or Advise reach the callers, which catch them.
        /// </summary>
        private void ReattachEvents(Renderer renderer, Server server)
        {
            Logger.Log(LogLevel.DEBUG, "ReattachEvents");
            if (!eventsAttached && isInit)
            {
                if (connID < 0)
                {
                    if (connectionManager == null)
                    {
                        this.connectionManager = new UPNPAVTOOLKITlib.AVConnectionManagerClass();
                        this.rendererClass = new UPNPAVTOOLKITlib.RenderingControlClass();
                        var transportClass = new UPNPAVTOOLKITlib.AVTransportClass();
                        transport = new TransportHelper(transportClass);
                        try
                        {
                            this.connectionManager.Init(renderer.InternalDevice, server.InternalDevice, transportClass, this.rendererClass);
                        }
                        catch
                        {
                            connectionManager = null;
                            return;
                        }
                    }
                    this.connectionManager.PrepareForConnection(lastProtocol, "", 0, "Input", ref connID, ref this.transportInstanceId, ref this.rendererInstanceId);
                }
                this.rendererClass.Advise(this.rendererInstanceId, this);
                this.transport.Advise(this.transportInstanceId, this);
                GetStateFromRenderer();
                // Reported under the same "TransportState" key that StateChanged uses for events.
                this.renderer.Update("TransportState", currentState);
                eventsAttached = true;
            }
        }

        //Some device have specific metadata that they want and can reject the content
        private static void SanitizeMetadata(ref string Result, IList<Resolution> allowedResolutions)
        {
            // Parses the DIDL-Lite result and removes refID from the first item. It then removes
            // every res element whose protocolInfo matches no allowed resolution's Protocol. For
            // example, with allowed {A} and res entries A and B, only A remains. Any failure, such
            // as bad XML, no item, or a res without protocolInfo, is swallowed and Result is left
            // unchanged.
            try
            {
                var doc = XDocument.Parse(Result);

                var namespaces = new XmlNamespaceManager(new NameTable());
                namespaces.AddNamespace("def", "urn:schemas-upnp-org:metadata-1-0/DIDL-Lite/");
                XNamespace UntypedNamespace = "urn:schemas-upnp-org:metadata-1-0/DIDL-Lite/";
                XElement documentElement = doc.Root.Element(UntypedNamespace + "item");

                if (documentElement.Attribute("refID") != null)
                {
                    documentElement.Attribute("refID").Remove(); // wmp12 freaking out about this attributeID so bye bye
                }
                // The matches are copied into a list first, so elements are not removed while the
                // lazy XPath enumeration is still running.
                List<XElement> elementsToRemove = new List<XElement>();
                foreach (var item in doc.XPathSelectElements("/def:DIDL-Lite/def:item/def:res", namespaces))
                {
                    elementsToRemove.Add(item);
                }
                foreach (var item in elementsToRemove)
                {
                    bool found = false;
                    foreach (var res in allowedResolutions)
                    {
                        if (res.Protocol == item.Attribute("protocolInfo").Value)
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                        item.Remove();
                }
                // Result is replaced only after every removal has succeeded.
                Result = doc.ToString(SaveOptions.None);
            }
            catch
            { }
        }

        /// <summary>
        /// Standard dispose pattern. Finalisation is suppressed because the COM objects have
        /// already been released.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the three COM objects once and nulls them, then sets disposed and clears
        /// isInit. A later Play or Stop then calls Init, which does nothing, and so returns false.
        /// </summary>
        public void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (transport != null && Marshal.IsComObject(transport.Transport))
                    Marshal.ReleaseComObject(transport.Transport);
                if (rendererClass != null && Marshal.IsComObject(rendererClass))
                    Marshal.ReleaseComObject(rendererClass);
                if (connectionManager != null && Marshal.IsComObject(connectionManager))
                    Marshal.ReleaseComObject(connectionManager);
                
                transport = null;
                rendererClass = null;
                connectionManager = null;
                disposed = true;
                isInit = false;
            }
        }

        /// <summary>
        /// Runs the same release path if Dispose was never called.
        /// </summary>
        ~RendererControl()
        {            // Finalizer calls Dispose(false)
            Dispose(false);
        }

        /// <summary>
        /// Toolkit callback for integer state variables. The value is converted to a string and
        /// handled like the string variants.
        /// </summary>
        public void OnStateChangedLong(string pszStateVariableName, int nValue)
        {
            Logger.Log(LogLevel.DEBUG, string.Format("OnStateChanged {0} - {1}", pszStateVariableName, nValue));
            StateChanged(pszStateVariableName, nValue.ToString());
        }

        /// <summary>
        /// The channel is logged but not passed on, so per-channel values reach StateChanged as
        /// plain values.
        /// </summary>
        public void OnStateChangedLongWithChannel(string pszStateVariableName, string pszChannel, int nValue)
        {
            Logger.Log(LogLevel.DEBUG, string.Format("OnStateChanged {0}({1}) - {2}", pszStateVariableName, pszChannel, nValue));
            StateChanged(pszStateVariableName, nValue.ToString());
        }

        public void OnStateChangedString(string pszStateVariableName, string pszValue)
        {
            Logger.Log(LogLevel.DEBUG, string.Format("OnStateChanged {0} - {1}", pszStateVariableName, pszValue));
            StateChanged(pszStateVariableName, pszValue);
        }

        /// <summary>
        /// Routes events by name, ignoring case. TransportState updates the moderated sink and the
        /// renderer, and TransportStatus is forwarded. Both Mute and Volume are reported under the
        /// "Volume" key. Any other name is ignored, and nothing happens when renderer is null.
        /// </summary>
        private void StateChanged(string message, string value)
        {
            Logger.Log(LogLevel.INFO, "Renderer state changed: {0} - {1}", message, value);
            if (renderer != null)
            {
                if (message.Equals("TransportState", StringComparison.OrdinalIgnoreCase))
                {
                    this.transportState.SetValue(value);
                    renderer.Update("TransportState", value);
                }
                else if (message.Equals("TransportStatus", StringComparison.OrdinalIgnoreCase))
                {
                    renderer.Update("TransportStatus", value);
                }
                else if (message.Equals("CurrentTransportActions", StringComparison.OrdinalIgnoreCase))
                {
                    // Unsupported at the moment.
                }
                else if (message.Equals("Mute", StringComparison.OrdinalIgnoreCase))
                {
                    renderer.Update("Volume", value);
                }
                else if (message.Equals("Volume", StringComparison.OrdinalIgnoreCase))
                {
                    renderer.Update("Volume", value);
                }
            }
        }
    }
}
