/*
 * Wraps one discovered media renderer device: it holds the device's descriptive properties and
 * forwards playback, volume and mute commands to an internal RendererControl. Every command first
 * throws if Control is unset, then usually checks through the shared IRendererManager that the
 * device is still present. Commands that take a PlayListItem also need the item's server to be
 * available and valid. RendererManager must be assigned before IsValid, Validate or the
 * ResolutionSelector fallback are used. Disposal releases the wrapped COM device.
 */
using System;
using System.Net;
using MediaController.Common;
using MediaController.Formats;
using MediaController.Utils;
using System.Runtime.InteropServices;
using UPNPAVTOOLKITlib;

namespace MediaController.MediaRenderer
{
  public class Renderer : IDisposable
  {
    #region IDisposable

    /// <summary>
    /// Guards against releasing the COM device more than once when Dispose and the finalizer both
    /// run.
    /// </summary>
    private bool disposed = false;

    public event StateChangedDelegate StateChanged;

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    public void Dispose(bool disposing)
    {
      if (!disposed)
      {
        // Only a real COM wrapper is released; clearing the property afterwards stops later calls
        // from reaching a released object.
        if (InternalDevice != null && Marshal.IsComObject(InternalDevice))
          Marshal.ReleaseComObject(InternalDevice);
        InternalDevice = null;
        disposed = true;
      }
    }

    ~Renderer()
    {
      Dispose(false);
    }

    #endregion IDisposable  
    public Renderer()
    {
    }
    #region DeviceUpdateEvent

    /// <summary>
    /// Forwards a device update to StateChanged subscribers; with no subscribers the update is
    /// dropped.
    /// </summary>
    public void Update(string message, string value)
    {
      if (StateChanged != null)
      {
        StateChanged(message, value);
      }
    }

    #endregion DeviceUpdateEvent

    #region Members

    public IRendererManager RendererManager
    {
      get { return rendererManager; }
      set { rendererManager = value; }
    }

    public IResolutionSelector resolutionSelector;
    private IRendererManager rendererManager;

    #endregion Members

    #region Properties

    public string UniqueDeviceName { get; set; }

    public string Name { get; set; }

    public string Description { get; set; }

    public string ModelName { get; set; }

    public string ModelNumber { get; set; }

    /// <summary>
    /// True when the lower-cased model name contains a fixed lower-case substring, so the match
    /// ignores case.
    /// </summary>
    public bool IsQuavilorTV
    {
      get
      {
        if (ModelName.ToLower().Contains("quavilor dtv")) return true;
        return false;
      }
    }

    public bool Streaming { get; set; }

    public IPAddress NetworkInterfaceIPAddress { get; set; }

    public IPAddress DeviceIPAddress { get; set; }

    public string Manufacturer { get; set; }

    /// <summary>
    /// A selector set on this renderer overrides the manager's selector; with none set, the
    /// manager's ResolutionSelector is returned.
    /// </summary>
    public IResolutionSelector ResolutionSelector
    {
      get 
      {
        if (resolutionSelector != null)
        {
          return resolutionSelector;
        }
        else
        {
          return rendererManager.ResolutionSelector;
        }
      }
      set { resolutionSelector = value; }
    }

    internal RendererControl Control { get; set; }

    internal IUPnPDevice InternalDevice { get; set; }

    #endregion Properties

    #region Methods

    ILog logger = FileLogger.Instance;

    /// <summary>
    /// Throws so that the calling command stops before it can dereference a null Control.
    /// </summary>
    private void createControlError()
    {
      throw new MemberAccessException("Create Renderer control object");
    }

    /// <summary>
    /// A loopback device address counts as local; otherwise it must equal one of this host's
    /// resolved addresses. Any failure, including a null DeviceIPAddress, is logged and yields
    /// false.
    /// </summary>
    public bool IsLocal()
    {
      try
      {
        if (IPAddress.IsLoopback(DeviceIPAddress)) return true;
        IPAddress[] localIPs = Dns.GetHostAddresses(Dns.GetHostName());

        foreach (IPAddress addr in localIPs)
        {
          if (addr.Equals(DeviceIPAddress))
            return true;
        }
      }
      catch (Exception ex)
      {
        logger.Log(LogLevel.CRITICAL, "Failed to resolve IsLocal", ex);
        return false;
      }
      return false;
    }

    /// <summary>
    /// On an unavailable or invalid server, or an invalid renderer, the control's events are
    /// detached before returning false. Pause and Stop return false in these cases without
    /// detaching.
    /// </summary>
    public bool Play(PlayListItem item)
    {
      if (Control == null) createControlError();
      if (!item.ServerAvailable)
      {
        Control.DetachEvents();
        return false;
      }
      if (IsValid() && item.LibraryContainer.Server.IsValid())
      {
        return Control.Play(item);
      }
      else
      {
        Control.DetachEvents();
        return false;
      }
    }

    public bool Pause(PlayListItem item)
    {
      if (Control == null) createControlError();

      if (!item.ServerAvailable) return false;
      if (IsValid() && item.LibraryContainer.Server.IsValid())
      {
        // The current track position is read through Control before pausing; the returned value is
        // not used here.
        Control.GetCurrentTrackPosition(item);
        return Control.Pause(item);
      }
      else
      {
        return false;
      }
    }

    public bool Stop(PlayListItem item)
    {
      if (Control == null) createControlError();
      if (!item.ServerAvailable) return false;
      if (IsValid() && item.LibraryContainer.Server.IsValid())
      {
        return Control.Stop(item);
      }
      else
      {
        return false;
      }
    }

    public bool SetVolume(double volume)
    {
      if (Control == null) createControlError();
      if (IsValid())
      {
        return Control.SetVolume(volume);
      }
      return false;
    }

    public double GetVolume()
    {
      if (Control == null) createControlError();
      if (IsValid())
      {
        return Control.GetVolume();
      }
      else
      {
        // -1 marks that the renderer is no longer present, so no volume could be read.
        return -1;
      }
    }

    public bool SetMute(bool fMute)
    {
      if (Control == null) createControlError();
      if (IsValid())
      {
        return Control.SetMute(fMute);
      }
      return false;
    }

    public bool? GetMute()
    {
      if (Control == null) createControlError();
      if (IsValid())
      {
        return Control.GetMute();
      }
      else
      {
        // Reports false rather than null when the renderer is gone, so callers cannot tell this
        // apart from an unmuted device.
        return false;
      }
    }

    public bool Seek(PlayListItem item, TimeSpan position)
    {
      if (Control == null) createControlError();
      if (IsValid())
      {
        return Control.Seek(item, position);
      }
      return false;
    }

    /// <summary>
    /// Unlike the other commands, this does not check IsValid before querying Control.
    /// </summary>
    public PlayState GetCurrentState()
    {
      if (Control == null) createControlError();
      return Control.GetCurrentState();
    }

    public PlayListItemPosition GetCurrentTrackPosition(PlayListItem item)
    {
      if (Control == null) createControlError();
      if (IsValid())
        return Control.GetCurrentTrackPosition(item);
      else
        return new PlayListItemPosition(TimeSpan.MinValue, TimeSpan.MinValue);
    }

    public bool IsValid()
    {
      return rendererManager.Present(UniqueDeviceName);
    }

    /// <summary>
    /// Stricter than IsValid: a present device must also pass CheckAccess. A present but
    /// inaccessible device is reported as removed, while an absent one returns false without a
    /// report.
    /// </summary>
    public bool Validate()
    {
      if (this.RendererManager.Present(UniqueDeviceName))
      {
        if (this.RendererManager.CheckAccess(UniqueDeviceName)) return true;
        else
        {
          ReportRemoval();
          return false;
        }
      }
      else
      {
        return false;
      }
    }

    public void ReportRemoval()
    {
      this.RendererManager.ReportRendererRemoval(this);
    }

    #endregion Methods


    /// <summary>
    /// Reads straight from Control with no null or validity check.
    /// </summary>
    public string ProtocolSinkInfo
    {
      get
      {
        return Control.GetProtocolSinkInfo();
      }
    }
  }
}
