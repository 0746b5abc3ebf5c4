/*
 * Polls a UPnP media renderer for its transport state and the current track's position, and sets
 * up the AV connection lazily on the first position request. GetCurrentTrackPosition drives the
 * flow: Init binds the connection manager, transport and rendering control to the renderer and a
 * media server. ReattachEvents then prepares a connection and subscribes this object to both
 * services, and GetCurrentState reads the transport state before position info is read. Failures
 * and DetachEvents reset the shared COM objects, connection and instance IDs so a later call
 * rebuilds them, and Dispose releases them for good.
 */
using System;
using System.Runtime.InteropServices;
using MediaController.Common;
using MediaController.MediaServer;
using MediaController.Utils;
using UPNPAVTOOLKITlib;
using UPNPLib;

namespace MediaController.MediaRenderer
{
	internal class TrackPositionTracker : IDisposable, IEventSink2
	{
		/// <summary>
		/// The transport and rendering-control instance IDs and the connection ID stay -1 until
		/// PrepareForConnection fills them; a negative connID tells ReattachEvents that a new
		/// connection is needed.
		/// </summary>
		private int transportInstanceId = -1;

		private int rendererInstanceId = -1;

		private int connID = -1;

		private AVConnectionManagerClass connectionManager = new AVConnectionManagerClass();

		private RenderingControlClass rendererClass = new RenderingControlClass();

		/// <summary>
		/// Set by Dispose; after that Init does nothing, so isInit stays false.
		/// </summary>
		private bool disposed;

		/// <summary>
		/// True only after the connection manager's Init succeeds; it gates event attachment and
		/// state queries.
		/// </summary>
		private bool isInit;

		/// <summary>
		/// Upper-cased transport state text from GetTransportInfo, or "STOPPED" when it cannot be
		/// read.
		/// </summary>
		private string currentState;

		private TimeSpan currentTrackDuration;

		private bool eventsAttached;

		private string lastProtocol;

		private TransportHelper transport;

		private Renderer _renderer;

		public PlayState CurrentState { get; private set; }

		/// <summary>
		/// Prefers a Renderer rebuilt from the device found on the network by its UDN, keeping only
		/// the caller's network interface address; if the lookup finds nothing, the passed object
		/// is used.
		/// </summary>
		public TrackPositionTracker(Renderer renderer)
		{
			this._renderer = this.FindByUDN(renderer.UniqueDeviceName);
			if (this._renderer == null)
			{
				this._renderer = renderer;
			}
			else
			{
				this._renderer.NetworkInterfaceIPAddress = renderer.NetworkInterfaceIPAddress;
			}
		}

		/// <summary>
		/// Returns null when no device has the UDN or the device lacks the AV toolkit device
		/// interface.
		/// </summary>
		private Renderer FindByUDN(string udn)
		{
			UPnPFinder finder = new UPnPFinder();
			UPnPDevice device = finder.FindByUDN(udn);
			if (device == null)
			{
				return null;
			}
			UPNPAVTOOLKITlib.IUPnPDevice avDevice = device as UPNPAVTOOLKITlib.IUPnPDevice;
			if (avDevice == null)
			{
				return null;
			}
			return new Renderer
			{
				InternalDevice = avDevice,
				UniqueDeviceName = avDevice.UniqueDeviceName,
				Name = avDevice.FriendlyName,
				Description = avDevice.ModelName,
				Manufacturer = avDevice.ManufacturerName,
				ModelName = avDevice.ModelName,
				ModelNumber = avDevice.ModelNumber,
				DeviceIPAddress = Helper.GetDeviceIPAddress(avDevice)
			};
		}

		/// <summary>
		/// Binds the services to the renderer and server devices. On a SystemException the COM
		/// objects are released and nulled and isInit stays false, so the next position request
		/// tries Init again with new objects.
		/// </summary>
		private void Init(Renderer renderer, Server server)
		{
			try
			{
				if (!this.disposed)
				{
					// The objects made by the field initializers are used, not replaced.
					this.connectionManager = this.connectionManager ?? new AVConnectionManagerClass();
					this.rendererClass = this.rendererClass ?? new RenderingControlClass();
					AVTransportClass transportClass = new AVTransportClass();
					this.transport = new TransportHelper(transportClass);
					this.connectionManager.Init(renderer.InternalDevice, server.InternalDevice, transportClass, this.rendererClass);
					this.isInit = true;
				}
			}
			catch (SystemException)
			{
				if (this.transport != null && Marshal.IsComObject(this.transport.Transport))
				{
					Marshal.ReleaseComObject(this.transport.Transport);
				}
				if (this.rendererClass != null && Marshal.IsComObject(this.rendererClass))
				{
					Marshal.ReleaseComObject(this.rendererClass);
				}
				if (this.connectionManager != null && Marshal.IsComObject(this.connectionManager))
				{
					Marshal.ReleaseComObject(this.connectionManager);
				}
				this.transport = null;
				this.rendererClass = null;
				this.connectionManager = null;
			}
		}

		/// <summary>
		/// Acts only while initialized and not yet attached. After DetachEvents has reset connID, a
		/// new connection is prepared to get fresh instance IDs before this tracker subscribes to
		/// rendering control and transport events; a released manager is rebuilt first, and a
		/// failed rebuild returns without attaching.
		/// </summary>
		private void ReattachEvents(Renderer renderer, Server server)
		{
			if (!this.eventsAttached && this.isInit)
			{
				if (this.connID < 0)
				{
					if (this.connectionManager == null)
					{
						this.connectionManager = new AVConnectionManagerClass();
						this.rendererClass = new RenderingControlClass();
						AVTransportClass transportClass = new AVTransportClass();
						this.transport = new TransportHelper(transportClass);
						try
						{
							this.connectionManager.Init(renderer.InternalDevice, server.InternalDevice, transportClass, this.rendererClass);
						}
						catch
						{
							this.connectionManager = null;
							return;
						}
					}
					this.connectionManager.PrepareForConnection("", "", 0, "Input", ref this.connID, ref this.transportInstanceId, ref this.rendererInstanceId);
				}
				this.rendererClass.Advise(this.rendererInstanceId, this);
				this.transport.Advise(this.transportInstanceId, this);
				this.eventsAttached = true;
			}
		}

		public void DetachEvents()
		{
			if (this.eventsAttached)
			{
				this.rendererClass.Unadvise(this.rendererInstanceId, this);
				this.transport.Unadvise(this.transportInstanceId, this);
				this.eventsAttached = false;
				// Resetting the IDs makes the next ReattachEvents prepare a new connection, and
				// makes GetStateFromRenderer report STOPPED until then.
				this.connID = -1;
				this.transportInstanceId = -1;
			}
		}

		/// <summary>
		/// Without init or a transport instance the state is STOPPED, and a failed query also
		/// yields STOPPED.
		/// </summary>
		private void GetStateFromRenderer()
		{
			if (this.isInit && this.transportInstanceId != -1)
			{
				if (!this.disposed)
				{
					string transportState = "";
					string transportStatus = "";
					string currentSpeed = "";
					try
					{
						this.transport.GetTransportInfo((uint)this.transportInstanceId, ref transportState, ref transportStatus, ref currentSpeed);
						// Upper-casing lets GetCurrentState match, for example, "playing" as
						// "PLAYING".
						this.currentState = transportState.ToUpperInvariant();
						return;
					}
					catch (StandardErrorException)
					{
						this.currentState = "STOPPED";
						return;
					}
					catch (SystemException)
					{
						this.currentState = "STOPPED";
						return;
					}
				}
			}
			else
			{
				this.currentState = "STOPPED";
			}
		}

		/// <summary>
		/// Refreshes the state, then maps the UPnP transport state names; any other value gives
		/// UnKnown.
		/// </summary>
		internal PlayState GetCurrentState()
		{
			this.GetStateFromRenderer();
			if (this.currentState != null)
			{
				if (this.currentState == "PLAYING")
				{
					return PlayState.Play;
				}
				if (this.currentState == "PAUSED_PLAYBACK")
				{
					return PlayState.Pause;
				}
				if (this.currentState == "STOPPED")
				{
					return PlayState.Stopped;
				}
				if (this.currentState == "TRANSITIONING")
				{
					return PlayState.Transitioning;
				}
				if (this.currentState == "NO_MEDIA_PRESENT")
				{
					return PlayState.NoMediaPresent;
				}
			}
			return PlayState.UnKnown;
		}

		/// <summary>
		/// Returns the current track's duration and elapsed time. Both are zero when the renderer
		/// is not playing or paused, or when anything fails. After Dispose, Init does nothing, so
		/// the state reads STOPPED and zeros are returned.
		/// </summary>
		public PlayListItemPosition GetCurrentTrackPosition(PlayListItem item)
		{
			uint track = 0u;
			string trackMetaData = "";
			string trackDuration = "";
			string trackURI = "";
			string relTime = "";
			string absTime = "";
			int absCount = 0;
			int relCount = 0;
			if (!this.isInit)
			{
				this.Init(this._renderer, item.LibraryContainer.Server);
			}
			try
			{
				this.ReattachEvents(this._renderer, item.LibraryContainer.Server);
				PlayState currentState = this.GetCurrentState();
				this.CurrentState = currentState;
				if (currentState == PlayState.Play || currentState == PlayState.Pause)
				{
					this.transport.GetPositionInfo((uint)this.transportInstanceId, ref track, ref trackDuration, ref trackMetaData, ref trackURI, ref relTime, ref absTime, ref relCount, ref absCount);
					// Durations are parsed as TimeSpan text; for example, "0:03:25" gives 205
					// seconds. A zero duration falls back to the currentTrackDuration field.
					TimeSpan trackLength = TimeSpan.Parse(trackDuration);
					if (trackLength.TotalSeconds == 0.0)
					{
						trackLength = this.currentTrackDuration;
					}
					return new PlayListItemPosition(trackLength, TimeSpan.Parse(relTime));
				}
			}
			catch (SystemException)
			{
				// This covers COM failures and unparseable time strings, since FormatException is
				// a SystemException; detaching forces a fresh connection on the next call.
				this.DetachEvents();
			}
			return new PlayListItemPosition(TimeSpan.Zero, TimeSpan.Zero);
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Runs once; it releases the transport, rendering control and connection manager COM
		/// objects and clears isInit so no query reaches them afterwards.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (!this.disposed)
			{
				// The renderer drops its subscriptions to this tracker before the objects go.
				this.DetachEvents();
				if (this.transport != null && Marshal.IsComObject(this.transport.Transport))
				{
					Marshal.ReleaseComObject(this.transport.Transport);
				}
				if (this.rendererClass != null && Marshal.IsComObject(this.rendererClass))
				{
					Marshal.ReleaseComObject(this.rendererClass);
				}
				if (this.connectionManager != null && Marshal.IsComObject(this.connectionManager))
				{
					Marshal.ReleaseComObject(this.connectionManager);
				}
				this.transport = null;
				this.rendererClass = null;
				this.connectionManager = null;
				this.disposed = true;
				this.isInit = false;
			}
		}

		/// <summary>
		/// Event callbacks do nothing; state and position come from polling instead.
		/// </summary>
		public void OnStateChangedLong(string pszStateVariableName, int nValue)
		{
		}

		public void OnStateChangedLongWithChannel(string pszStateVariableName, string pszChannel, int nValue)
		{
		}

		public void OnStateChangedString(string pszStateVariableName, string pszValue)
		{
		}
	}
}
