/*
 * Checks how a play-list item picks one of its resources for a renderer's sink protocol list, how
 * an entry that knows only its server and id finds its resources, and how a position tracker reads
 * a playing renderer, all against the UPnP network the process finds. Tests build DIDL-Lite text
 * with Didl and Res, parse it through Item and wrap it in a PlayListItem. The constructor finds
 * the one media server first, and every helper uses that server field.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using MediaController.Common;
using MediaController.Formats;
using MediaController.MediaRenderer;
using MediaController.MediaServer;
using UPNPAVTOOLKITlib;
using Xunit;

namespace MediaController.Tests
{
    // The stand-in network keeps one renderer state for the whole process and reads its media
    // folder from the environment, so these tests run alone.
    [CollectionDefinition("Stand-in network", DisableParallelization = true)]
    public class StandInNetworkCollection
    {
    }

    [Collection("Stand-in network")]
    public class RendererTests
    {
        /// <summary>
        /// Device type URNs passed to FindSync; the Single() calls on the results make each test
        /// expect exactly one device of that type.
        /// </summary>
        private const string MediaRendererType = "urn:schemas-upnp-org:device:MediaRenderer:1";
        private const string MediaServerType = "urn:schemas-upnp-org:device:MediaServer:1";

        private readonly Server server;

        public RendererTests()
        {
            // The stand-in network's media server.
            UPNPLib.UPnPDevice device = new UPnPFinder().FindSync(MediaServerType).Cast<UPNPLib.UPnPDevice>().Single();
            // Maps the found UPnP device to the program's own Server by its UDN; Single() above
            // fails the test unless exactly one media server answers.
            server = new ServerManager().FindByUDN(device.UniqueDeviceName);
        }

        private static string Res(string protocolInfo, string url, string resolution = null, string duration = null)
        {
            // Optional attributes are left out when null, so Res("p", "u") gives <res
            // protocolInfo="p">u</res>.
            return string.Format("<res protocolInfo=\"{0}\"{1}{2}>{3}</res>", protocolInfo,
                resolution == null ? "" : " resolution=\"" + resolution + "\"",
                duration == null ? "" : " duration=\"" + duration + "\"", url);
        }

        private static string Didl(string id, string upnpClass, params string[] resources)
        {
            return "<DIDL-Lite xmlns=\"urn:schemas-upnp-org:metadata-1-0/DIDL-Lite/\" xmlns:dc=\"http://purl.org/dc/elements/1.1/\" " +
                "xmlns:upnp=\"urn:schemas-upnp-org:metadata-1-0/upnp/\"><item id=\"" + id + "\" parentID=\"0\" restricted=\"1\">" +
                "<dc:title>" + id + "</dc:title><upnp:class>" + upnpClass + "</upnp:class>" + string.Concat(resources) + "</item></DIDL-Lite>";
        }

        private LibraryContainer Item(string didl)
        {
            UPnPObjectCollectionClass objects = new UPnPObjectCollectionClass();
            objects.Init(didl);
            // Single() requires the text to hold exactly one object, which becomes a
            // LibraryContainer of the test's server.
            return new LibraryContainer(server, objects.Cast<IUPnPObject>().Single());
        }

        private PlayListItem Movie()
        {
            // The selection tests rely on this order: rtsp first, then the HD WMV, the SD MP4 and
            // the small WMV, each lasting 90 seconds.
            return new PlayListItem(Item(Didl("movie", "object.item.videoItem",
                Res("rtsp-rtp-udp:*:video/mp4:*", "rtsp://127.0.0.1:9/stream.mp4", "720x576", "0:01:30.000"),
                Res("http-get:*:video/x-ms-wmv:DLNA.ORG_PN=WMVMED_BASE", "http://127.0.0.1:9/hd.wmv", "1280x720", "0:01:30.000"),
                Res("http-get:*:video/mp4:DLNA.ORG_PN=AVC_MP4_MP_SD_AAC_MULT5", "http://127.0.0.1:9/sd.mp4", "720x576", "0:01:30.000"),
                Res("http-get:*:video/x-ms-wmv:DLNA.ORG_PN=WMVMED_BASE", "http://127.0.0.1:9/small.wmv", "640x480", "0:01:30.000"))), 0);
        }

        // The rtsp entry, though accepted, is left out of the choice.
        [Fact]
        public void BestResolutionIsTheFirstOfTheItemsEntriesThatTheSinkListAccepts()
        {
            PlayListItem movie = Movie();

            // Traced: the rtsp entry is skipped, hd.wmv finds no WMV entry in the sink list, and
            // sd.mp4 matches the upper-case HTTP-GET:*:VIDEO/MP4:* entry, so matching ignores case
            // and a * fourth field takes any profile.
            Resolution chosen = new ResolutionSelector().GetBestResolution("rtsp-rtp-udp:*:video/mp4:*,http-get:*:audio/mpeg:DLNA.ORG_PN=MP3,HTTP-GET:*:VIDEO/MP4:*", movie);

            Assert.Equal("http://127.0.0.1:9/sd.mp4", chosen.Url.OriginalString);
            Assert.Equal("http-get:*:video/mp4:DLNA.ORG_PN=AVC_MP4_MP_SD_AAC_MULT5", chosen.Protocol);
            Assert.Equal(TimeSpan.FromSeconds(90), chosen.Duration);
            Assert.Equal(new System.Windows.Size(720, 576), chosen.Size);
            // All four entries count, the rtsp one included, though only one is chosen.
            Assert.Equal(4, movie.AllSupportedResolutions().Count);
        }

        [Fact]
        public void ItemThatTheSinkListAcceptsNoneOfIsNotSupported()
        {
            // No entry fits: the sink list takes MP3, MPEG video, and WMV only over rtsp, while
            // the item's WMV entries are http-get and its MP4 type appears nowhere.
            StandardErrorException e = Assert.Throws<StandardErrorException>(() =>
                new ResolutionSelector().GetBestResolution("http-get:*:audio/mpeg:*,http-get:*:video/mpeg:*,rtsp-rtp-udp:*:video/x-ms-wmv:*", Movie()));

            Assert.Equal(StandardError.FormatNotSupported, e.Error);
        }

        // An entry read back from the play history keeps only its server and id.
        [Fact]
        public void PlayHistoryEntryReadsItsEntriesFromItsServer()
        {
            // A random temp folder holding one 16-byte song.mp3 becomes the server's media folder,
            // read from the environment; the old value is kept to be put back.
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, "song.mp3"), new byte[16]);
            string oldFolder = Environment.GetEnvironmentVariable("MEDIACONTROLLER_MEDIA_FOLDER");
            Environment.SetEnvironmentVariable("MEDIACONTROLLER_MEDIA_FOLDER", folder);
            try
            {
                ServerManager manager = new ServerManager();
                // The container below knows only a UDN, so the manager must already hold the
                // server to find it by that name.
                manager.ReportServerAdd(server);
                LibraryContainer song = new LibraryContainer(manager) { UniqueDeviceName = server.UniqueDeviceName, Id = "0/song.mp3" };

                Resolution resolution = Assert.Single(new PlayListItem(song, 0).AllSupportedResolutions());

                Assert.Equal("http-get:*:audio/mpeg:*", resolution.Protocol);
                Assert.EndsWith("/media/0/song.mp3", resolution.Url.AbsoluteUri);
            }
            finally
            {
                // Runs even when an assertion fails, so later tests see the old environment and no
                // leftover folder.
                Environment.SetEnvironmentVariable("MEDIACONTROLLER_MEDIA_FOLDER", oldFolder);
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void TrackerReadsThePlayingTracksDurationAndPosition()
        {
            // Drives the renderer directly with the toolkit, so only the tracker's reading is
            // under test.
            UPNPLib.UPnPDevice device = new UPnPFinder().FindSync(MediaRendererType).Cast<UPNPLib.UPnPDevice>().Single();
            string didl = Didl("clip", "object.item.videoItem", Res("http-get:*:video/mp4:*", "http://127.0.0.1:9/clip.mp4", null, "0:03:25.000"));
            PlayListItem item = new PlayListItem(Item(didl), 0);

            // The renderer is told to play as RendererControl.Play tells it.
            AVConnectionManagerClass connectionManager = new AVConnectionManagerClass();
            AVTransportClass transport = new AVTransportClass();
            connectionManager.Init((UPNPAVTOOLKITlib.IUPnPDevice)device, server.InternalDevice, transport, new RenderingControlClass());
            int connectionId = 0, transportId = 0, renderingId = 0;
            // The ref arguments come back holding the ids the renderer assigns; the transport id
            // addresses the later SetAVTransportURI, Play and Stop.
            connectionManager.PrepareForConnection("http-get:*:video/mp4:*", "", 0, "Input", ref connectionId, ref transportId, ref renderingId);
            transport.SetAVTransportURI((uint)transportId, "http://127.0.0.1:9/clip.mp4", didl);
            transport.Play((uint)transportId, "1");

            // The tracker needs only the renderer's UDN; using disposes it even when an assertion
            // fails.
            using (TrackPositionTracker tracker = new TrackPositionTracker(new Renderer { UniqueDeviceName = device.UniqueDeviceName }))
            {
                PlayListItemPosition first = tracker.GetCurrentTrackPosition(item);
                Thread.Sleep(2100);
                // The reads are about 2.1 seconds apart; the 1 to 4 second range leaves room for
                // scheduling and reporting delays.
                PlayListItemPosition second = tracker.GetCurrentTrackPosition(item);

                Assert.Equal(PlayState.Play, tracker.CurrentState);
                // "0:03:25.000" in the DIDL reads as 3 minutes 25 seconds on both calls.
                Assert.Equal(new TimeSpan(0, 3, 25), first.Duration);
                Assert.Equal(new TimeSpan(0, 3, 25), second.Duration);
                Assert.InRange(second.Position - first.Position, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(4));

                // Stopped, the track has no position to report.
                transport.Stop((uint)transportId);
                PlayListItemPosition stopped = tracker.GetCurrentTrackPosition(item);

                Assert.Equal(PlayState.Stopped, tracker.CurrentState);
                Assert.Equal(TimeSpan.Zero, stopped.Duration);
            }
        }

        // A sink entry naming a DLNA profile takes only that profile.
        [Fact]
        public void SinkEntryWithAProfileAcceptsOnlyThatProfile()
        {
            // The first sink entry names another WMV profile, so neither WMV entry fits; the
            // second names the SD MP4 profile with an extra parameter after it and still matches
            // sd.mp4.
            Resolution chosen = new ResolutionSelector().GetBestResolution("http-get:*:video/x-ms-wmv:DLNA.ORG_PN=WMVHIGH_FULL,http-get:*:video/mp4:DLNA.ORG_PN=AVC_MP4_MP_SD_AAC_MULT5;DLNA.ORG_OP=01", Movie());

            Assert.Equal("http://127.0.0.1:9/sd.mp4", chosen.Url.OriginalString);
            // With WMVMED_BASE accepted, hd.wmv wins over small.wmv only because it comes first in
            // the item.
            Assert.Equal("http://127.0.0.1:9/hd.wmv", new ResolutionSelector().GetBestResolution("http-get:*:video/x-ms-wmv:DLNA.ORG_PN=WMVMED_BASE", Movie()).Url.OriginalString);
        }

        [Fact]
        public void ManagerGivesNoRendererForAnUnknownUdn()
        {
            Assert.Null(new RendererManager().GetRendererByName("uuid:00000000-0000-0000-0000-000000000000"));
        }
    }
}
