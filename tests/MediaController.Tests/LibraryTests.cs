using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using MediaController.Common;
using MediaController.MediaServer;
using MediaController.Utils;
using UPNPAVTOOLKITlib;
using Xunit;

namespace MediaController.Tests
{
    // Points the media-server stand-in at a temporary folder, so these tests run alone.
    [Collection("Stand-in network")]
    public class LibraryTests : IDisposable
    {
        // The filter of the aggregation's walk (LibraryAggregation.UpdateCollectionItems).
        private const string WalkFilter = "@id,@ParentID,@refID,dc:title,upnp:album,upnp:artist,upnp:genre,dc:date,upnp:class,res,res@duration,res@size,upnp:albumArtURI";

        /// <summary>
        /// Kept so that Dispose can put back whatever value was there before; a null value makes
        /// SetEnvironmentVariable delete the variable again.
        /// </summary>
        private readonly string oldMediaFolder = Environment.GetEnvironmentVariable("MEDIACONTROLLER_MEDIA_FOLDER");
        /// <summary>
        /// A random name under the temp folder gives each test instance a folder of its own.
        /// </summary>
        private readonly string mediaFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly Server server;

        public LibraryTests()
        {
            // The root holds one container, Movies, with clip.mp4 inside it, plus pic.jpg and
            // song.wav; the tests find these entries by their titles "Movies", "pic" and "song".
            Directory.CreateDirectory(Path.Combine(mediaFolder, "Movies"));
            File.WriteAllBytes(Path.Combine(mediaFolder, "Movies", "clip.mp4"), new byte[100]);
            File.WriteAllBytes(Path.Combine(mediaFolder, "pic.jpg"), new byte[300]);
            File.WriteAllBytes(Path.Combine(mediaFolder, "song.wav"), TwoSecondWave());
            // Set before the device is found and browsed, so that the Server below reads this
            // folder.
            Environment.SetEnvironmentVariable("MEDIACONTROLLER_MEDIA_FOLDER", mediaFolder);

            // First throws if no MediaServer device is found, so a missing server fails the
            // constructor rather than a later assertion.
            UPNPLib.UPnPDevices found = new UPnPFinder().FindSync("urn:schemas-upnp-org:device:MediaServer:1");
            server = new ServerManager().FindByUDN(found.Cast<UPNPLib.IUPnPDevice>().First().UniqueDeviceName);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("MEDIACONTROLLER_MEDIA_FOLDER", oldMediaFolder);
            Directory.Delete(mediaFolder, true);
        }

        // 8000 bytes a second of 8-bit mono sound.
        private static byte[] TwoSecondWave()
        {
            // The result is a 44-byte header followed by 16000 data bytes, so the file is 16044
            // bytes long; the song's Size assertion depends on this.
            MemoryStream wave = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(wave);
            // Char arrays are written as raw bytes, whereas Write(string) would add a length
            // prefix and break the header.
            writer.Write("RIFF".ToCharArray());
            // The RIFF size is the file length less 8: 36 more header bytes plus 16000 data bytes.
            writer.Write(36 + 16000);
            writer.Write("WAVEfmt ".ToCharArray());
            writer.Write(16);
            // Format 1 (PCM) and 1 channel, followed by a sample rate of 8000, a byte rate of 8000
            // = 8000 × 1 channel × 1 byte, a block align of 1 and 8 bits per sample.
            writer.Write((short)1);
            writer.Write((short)1);
            writer.Write(8000);
            writer.Write(8000);
            writer.Write((short)1);
            writer.Write((short)8);
            writer.Write("data".ToCharArray());
            // 16000 data bytes at 8000 bytes a second give the two seconds that Duration reports.
            writer.Write(16000);
            writer.Write(new byte[16000]);
            return wave.ToArray();
        }

        // One page of a container's children, as the aggregation's walk browses them.
        private List<IUPnPObject> BrowseObjects(string id)
        {
            string result = "";
            uint returned = 0, total = 0, updateId = 0;
            // Asks for at most 50 children starting at index 0; the root here has only three.
            server.GetContentDirectory().Browse(id, "BrowseDirectChildren", WalkFilter, 0, 50, "", ref result, ref returned, ref total, ref updateId);
            UPnPObjectCollectionClass objects = new UPnPObjectCollectionClass();
            // Init throws when the text is not XML, so a malformed Browse result fails the test
            // here.
            objects.Init(Helper.SanitizeDIDLLiteString(result));
            return objects.Cast<IUPnPObject>().ToList();
        }

        private List<LibraryContainer> Browse(string id)
        {
            return BrowseObjects(id).Select(o => new LibraryContainer(server, o)).ToList();
        }

        [Fact]
        public void EntriesTakeTheirKindFromTheClassAndTheirDetailsFromTheProperties()
        {
            // Single throws if a title is missing or appears twice, which pins down the folder
            // layout written by the constructor.
            List<LibraryContainer> root = Browse("0");
            LibraryContainer movies = root.Single(lc => lc.Title == "Movies");
            LibraryContainer pic = root.Single(lc => lc.Title == "pic");
            LibraryContainer song = root.Single(lc => lc.Title == "song");
            LibraryContainer clip = Browse(movies.Id).Single();

            Assert.True(movies.IsContainer && movies.IsFolder);
            Assert.False(movies.IsVideoItem || movies.IsMusicItem || movies.IsPhotoItem || movies.IsTopLevel);
            Assert.True(clip.IsVideoItem && !clip.IsContainer);
            Assert.True(song.IsMusicItem && !song.IsVideoItem && !song.IsPhotoItem);
            Assert.True(pic.IsPhotoItem && !pic.IsMusicItem);

            Assert.Equal(server.UniqueDeviceName, song.UniqueDeviceName);
            Assert.Same(server, song.Server);
            // 16000 data bytes ÷ 8000 bytes a second = 2 s, given here as H:MM:SS with
            // milliseconds.
            Assert.Equal("0:00:02.000", song.Duration);
            // 44 header bytes + 16000 data bytes.
            Assert.Equal("16044", song.Size);
            // Nothing in the folder gives an album or album art, so both stay null.
            Assert.Null(song.Album);
            Assert.Null(song.ArtUri);
            // The date is the file's local last-write time as yyyy-MM-dd, formatted with the
            // invariant culture so the expected string does not depend on the machine's locale.
            Assert.Equal(File.GetLastWriteTime(Path.Combine(mediaFolder, "pic.jpg")).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), pic.Date);
            ResourceInfo res = song.Resources.Single();
            Assert.EndsWith("/song.wav", res.Url);
            Assert.Equal("http-get:*:audio/wav:*", res.ProtocolInfo);
            Assert.Equal("0:00:02.000", res.Duration);

            // Its metadata reads back as the same object.
            UPnPObjectCollectionClass metadata = new UPnPObjectCollectionClass();
            metadata.Init(song.Metadata);
            IUPnPObject described = metadata.Cast<IUPnPObject>().Single();
            Assert.Equal(song.Id, described.Id);
            Assert.Equal("object.item.audioItem.musicTrack", described.Class);
            // With no attribute part in the name, "res" at index 0 gives the element's text, which
            // is the resource URL.
            Assert.Equal(res.Url, described.GetPropertyString("res", 0));
        }

        [Fact]
        public void TheCacheKeepsAnEntryWithoutItsServerOrUPnPObject()
        {
            List<LibraryContainer> items = Browse("0");
            BinaryFormatter formatter = new BinaryFormatter();
            MemoryStream cache = new MemoryStream();
            // The whole list is round-tripped through a MemoryStream; the loaded entries are new
            // objects, not the browsed ones.
            formatter.Serialize(cache, items);
            cache.Position = 0;

            List<LibraryContainer> loaded = (List<LibraryContainer>)formatter.Deserialize(cache);

            LibraryContainer song = loaded.Single(lc => lc.Title == "song");
            // After loading, the server and UPnP object are expected to be gone, while the kind,
            // id, duration and resources survive.
            Assert.Null(song.Server);
            Assert.Null(song.InternalObject);
            Assert.True(song.IsMusicItem);
            Assert.Equal(items.Single(lc => lc.Title == "song").Id, song.Id);
            Assert.Equal("0:00:02.000", song.Duration);
            Assert.EndsWith("/song.wav", song.Resources.Single().Url);
        }

        [Fact]
        public void APlayHistoryEntryFindsItsServerThroughTheManagerByName()
        {
            ServerManager manager = new ServerManager();
            // The entry carries only the server's name and the manager; it has no Server until the
            // manager learns of one with that name.
            LibraryContainer history = new LibraryContainer(manager) { UniqueDeviceName = server.UniqueDeviceName, Id = "0/song.wav" };
            Assert.Null(history.Server);

            manager.ReportServerAdd(server);

            // Same, not Equal: the entry must give back the very instance the manager was told
            // about.
            Assert.Same(server, history.Server);
        }

        [Fact]
        public void EntriesAddedToAServersCollectionReachTheLibraryAndItsListeners()
        {
            LibraryCollection library = new LibraryCollection();
            List<LibraryContainer> announced = new List<LibraryContainer>();
            library.ItemAdded += (sender, e) => announced.Add(e.NewItem);
            // Setting Parent is what makes items added to serverItems appear in the library and
            // raise its ItemAdded event, in the same order.
            LibraryCollection serverItems = new LibraryCollection { Parent = library };

            List<LibraryContainer> root = Browse("0");
            root.ForEach(serverItems.AddItem);

            Assert.Equal(root, serverItems.Items);
            Assert.Equal(root, library.Items);
            Assert.Equal(root, announced);
        }

        [Fact]
        public void ACachedCollectionIsUpdatedByIdAndAnUnknownIdIsLeftToBeAdded()
        {
            LibraryCollection library = new LibraryCollection();
            List<LibraryContainer> announced = new List<LibraryContainer>();
            library.ItemAdded += (sender, e) => announced.Add(e.NewItem);
            LibraryCollection cached = new LibraryCollection();
            List<LibraryContainer> root = Browse("0");
            root.ForEach(cached.AddItem);
            // Parent is set only after the collection is added, so the announcement checked below
            // comes from AddCollection.
            library.AddCollection(cached);
            cached.Parent = library;

            // A fresh object from a second browse, with the same id as the first cached entry,
            // since both browses list the root in the same order.
            IUPnPObject first = BrowseObjects("0").First();

            Assert.Equal(root, announced);
            // When the flag is false, the path becomes LibraryPath and the fresh object replaces
            // the entry's InternalObject; true returns mean the id was found.
            Assert.True(cached.UpdateItem(first, "\\Library", false));
            Assert.Same(first, cached.FindItem(first.Id).InternalObject);
            Assert.Equal("\\Library", cached.FindItem(first.Id).LibraryPath);
            // root.Last() is the instance held by the cached collection, so its changed
            // StoragePath can be read through root.
            Assert.True(cached.UpdateItem(root.Last().Id, "\\Storage", true));
            Assert.Equal("\\Storage", root.Last().StoragePath);
            // An id the collection does not hold gives false, leaving the caller to add the entry.
            Assert.False(cached.UpdateItem("0/elsewhere.mp4", "\\Storage", true));
        }

        /// <summary>
        /// Its ServerRemoved takes the server out of the aggregation with the flag false; the other
        /// callbacks do nothing.
        /// </summary>
        private sealed class RemovalObserver : IServerManagerCallback
        {
            public LibraryAggregation Aggregation;

            public void ServerAdded(Server server)
            {
            }

            // As ContentSelectorViewModel.ServerRemoved does.
            public void ServerRemoved(Server server)
            {
                Aggregation.RemoveServer(server, false);
            }

            public void ServerSearchComplete()
            {
            }
        }

        [Fact]
        public void ALeavingServersWalkIsStoppedSoTheNextServerIsNotQueuedBehindIt()
        {
            LibraryAggregation aggregation = new LibraryAggregation();
            ServerManager manager = new ServerManager();
            manager.Observers.Add(new RemovalObserver { Aggregation = aggregation });
            // Servers built by hand with only a name and a manager; no device sits behind them.
            Server leaving = new Server { UniqueDeviceName = "uuid:leaving", ServerManager = manager };
            Server next = new Server { UniqueDeviceName = "uuid:next", ServerManager = manager };

            // Under Mono the walk cannot run (it shows its progress through WPF), so it stays
            // listed unfinished, as a walk still browsing does.
            aggregation.AddServer(leaving);
            // The manager hands its observers a new Server carrying the same name.
            manager.ReportServerRemoval(leaving);
            aggregation.AddServer(next);

            // Had the leaving server's walk stayed listed, the next server would wait behind it
            // and this would be true.
            Assert.False(aggregation.IsWaitingUpdate(next));
        }

        [Fact]
        public void RemovingAServersEntriesKeepsTheOthersAndLaterAddsFollowTheLastHit()
        {
            Server other = new Server { UniqueDeviceName = "uuid:other" };
            List<LibraryContainer> root = Browse("0");
            LibraryContainer movies = root.Single(lc => lc.Title == "Movies");
            LibraryContainer pic = root.Single(lc => lc.Title == "pic");
            LibraryContainer song = root.Single(lc => lc.Title == "song");
            // The same UPnP object as the Movies clip, but owned by another server, so clearing
            // the test server's entries must keep it.
            LibraryContainer otherClip = new LibraryContainer(other, BrowseObjects(movies.Id).Single());

            // The server's entry first in the list goes with the rest of its entries.
            LibraryCollection library = new LibraryCollection();
            library.AddItem(movies);
            library.AddItem(otherClip);
            library.ClearServerItems(server.UniqueDeviceName);
            // Movies, listed first, goes along with the other entries of its server.
            Assert.Equal(new[] { otherClip }, library.Items);

            // A search puts the cursor on the other server's entry; clearing the entries behind
            // it leaves the cursor there.
            library = new LibraryCollection();
            new[] { otherClip, movies, pic, song }.ToList().ForEach(library.AddItem);
            Assert.Same(otherClip, library.FindItem(otherClip.Id));
            library.ClearServerItems(server.UniqueDeviceName);
            library.AddItem(pic);
            // Without the cursor staying on otherClip, pic would not land straight after it.
            Assert.Equal(new[] { otherClip, pic }, library.Items);

            // So does removing entries one by one.
            library = new LibraryCollection();
            new[] { otherClip, pic, song }.ToList().ForEach(library.AddItem);
            Assert.Same(otherClip, library.FindItem(otherClip.Id));
            library.RemoveItem(pic);
            library.RemoveItem(song);
            library.AddItem(movies);
            // After pic and song are removed one by one, movies is added just behind otherClip,
            // where the FindItem left the cursor.
            Assert.Equal(new[] { otherClip, movies }, library.Items);
        }

        // A device whose description is on a loopback port where nothing listens.
        private sealed class RefusingDevice : IUPnPDevice, UPNPLib.IUPnPDeviceDocumentAccess
        {
            private readonly int port;

            public RefusingDevice()
            {
                // Binding to port 0 lets the system choose a free port, and stopping the listener
                // leaves that port with nothing listening, so a connection to it is refused.
                TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
                closed.Start();
                port = ((IPEndPoint)closed.LocalEndpoint).Port;
                closed.Stop();
            }

            public string UniqueDeviceName { get { return "uuid:refusing"; } }
            public string FriendlyName { get { return "Refusing"; } }
            public string ManufacturerName { get { return "Refusing"; } }
            public string ModelName { get { return "Refusing"; } }
            public string ModelNumber { get { return "1"; } }

            public string GetDocumentURL()
            {
                return "http://127.0.0.1:" + port + "/description.xml";
            }
        }

        private sealed class RemovedServers : IServerManagerCallback
        {
            public List<string> Names = new List<string>();

            public void ServerAdded(Server server)
            {
            }

            public void ServerRemoved(Server server)
            {
                Names.Add(server.UniqueDeviceName);
            }

            public void ServerSearchComplete()
            {
            }
        }

        [Fact]
        public void AServerThatAnswersIsValidAndOneThatRefusesConnectionsIsReportedGone()
        {
            ServerManager manager = new ServerManager();
            RemovedServers removed = new RemovedServers();
            manager.Observers.Add(removed);
            // Validation reports through the server's manager, so this server is moved to the
            // manager that the observer listens to.
            server.ServerManager = manager;
            Server refusing = new Server(new RefusingDevice()) { UniqueDeviceName = "uuid:refusing", ServerManager = manager };
            manager.ReportServerAdd(server);
            manager.ReportServerAdd(refusing);

            Assert.True(server.Validate());
            Assert.False(refusing.Validate());

            // Exactly one removal is reported, by the refusing server's name, and the answering
            // server is not among them.
            Assert.Equal(new[] { "uuid:refusing" }, removed.Names);
            Assert.True(manager.Present(server.UniqueDeviceName));
            Assert.False(manager.Present("uuid:refusing"));
        }
    }
}
