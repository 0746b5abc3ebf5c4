/*
 * Merges the media items of several UPnP media servers into one shared LibraryCollection. Each
 * server is walked on its own background ThreadInfo thread, and because singleThreadMode is set
 * true in the constructor, servers added while a walk runs wait in a queue. A walk first tries a
 * per-server cache file under CacheFolder. Without one, it browses the server's content directory
 * recursively through UpdateCollectionItems and writes a new timestamped cache file. When a walk
 * finishes, ThreadProc_ThreadCompleted drops its entry, raises OneAggregationUpdated and starts
 * the next valid queued server; threadList and threadQueue are guarded by locking on themselves.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using System.Xml.Serialization;
using MediaController.Utils;
using UPNPAVTOOLKITlib;
using MediaController.MediaServer;

namespace MediaController.Common
{
    /// <summary>
    /// Event data that carries a new and an old LibraryContainer; the constructor without arguments
    /// leaves both null.
    /// </summary>
    public class LibraryAggregatoinEventArgs : EventArgs
    {
        public LibraryAggregatoinEventArgs()
        {
        }
        public LibraryAggregatoinEventArgs(LibraryContainer newItem, LibraryContainer oldItem)
        {
            NewItem = newItem;
            OldItem = oldItem;
        }
        public LibraryContainer NewItem{ get; set; }
        public LibraryContainer OldItem{ get; set; }
    }

    /// <summary>
    /// The static Instance is created when the type initializes, but the constructor is public, so
    /// other instances with their own lists, queue and collection can also be made.
    /// </summary>
    public class LibraryAggregation
    {
        /// <summary>
        /// Creating the shared instance runs the constructor, which reads UserSettings and may
        /// create the cache directory.
        /// </summary>
        private static LibraryAggregation instance = new LibraryAggregation();
        public static LibraryAggregation Instance
        {
            get
            {
                return instance;
            }
        }

        private ILog logger = FileLogger.Instance;
        private LibraryCollection totalCollection;

        /// <summary>
        /// Holds substrings of UPnP class names. Containers whose class contains one of them are
        /// not descended into, and the ExcludeClassString setter replaces this array.
        /// </summary>
        string[] excludingClasses = new string[] { };

        /// <summary>
        /// When true, AddServer starts a walk only if threadList is empty and queues every other
        /// server. The constructor always sets it true.
        /// </summary>
        private bool singleThreadMode;

        /// <summary>
        /// Per-server walk state. CancelEvent is a manual-reset flag that StopThread sets and the
        /// browse loop polls between pages, and ExitEvent is an auto-reset signal that the walk
        /// sets when it ends and StopThread waits on.
        /// </summary>
        public class ThreadInfo
        {
            public MediaServer.Server MyServer;
            public Thread MyThread;
            public ManualResetEvent CancelEvent;
            public AutoResetEvent ExitEvent;
            /// <summary>
            /// ExitEvent is set before the handlers run. The completion handler calls StopThread on
            /// this same worker thread, and its WaitOne then consumes the already-set auto-reset
            /// event and returns at once instead of waiting five seconds.
            /// </summary>
            public void RaiseCompletedEvent()
            {
                ExitEvent.Set();
                if (ThreadCompleted != null)
                    ThreadCompleted(this, new EventArgs());
            }
            public event EventHandler ThreadCompleted;
        };

        /// <summary>
        /// Restricts which types BinaryFormatter may create when reading a cache file. Any other
        /// type throws SerializationException, which LoadCacheFromFile catches, so the file is
        /// treated as having no cache.
        /// </summary>
        private sealed class CacheSerializationBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // With throwOnError false, a type name that cannot be resolved yields null instead
                // of an exception, and it is then rejected by the check below.
                Type type = Type.GetType(typeName + ", " + assemblyName, false);
                if (type == null || IsAllowed(type) == false)
                    throw new SerializationException("Unexpected type in cache file: " + typeName);
                return type;
            }

            /// <summary>
            /// Arrays are judged by their element type. Generic types must have List&lt;&gt;,
            /// Nullable&lt;&gt; or a definition from LibraryContainer's assembly, and each type
            /// argument must pass as well, so List&lt;LibraryContainer&gt; passes while
            /// Dictionary&lt;string,int&gt; fails. Other types pass if they come from that assembly
            /// or are in the short list of primitives and value types.
            /// </summary>
            private static bool IsAllowed(Type type)
            {
                if (type.IsArray)
                    return IsAllowed(type.GetElementType());
                if (type.IsGenericType)
                {
                    Type definition = type.GetGenericTypeDefinition();
                    if (definition != typeof(List<>) && definition != typeof(Nullable<>) && definition.Assembly != typeof(LibraryContainer).Assembly)
                        return false;
                    return type.GetGenericArguments().All(IsAllowed);
                }
                if (type.Assembly == typeof(LibraryContainer).Assembly)
                    return true;
                return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(DateTime) || type == typeof(TimeSpan)
                    || type == typeof(decimal) || type == typeof(Guid) || type == typeof(Uri);
            }
        }

        /// <summary>
        /// threadList holds the entries whose threads have been started, and threadQueue holds
        /// those waiting their turn. Where both are locked together, threadList is taken first.
        /// </summary>
        private List<ThreadInfo> threadList;
        private Queue<ThreadInfo> threadQueue;

        /// <summary>
        /// Recomputed on every read from the user application directory, so a changed setting is
        /// picked up by later calls.
        /// </summary>
        public static string CacheFolder
        {
            get
            {
                return System.IO.Path.Combine(UserSettings.Instance.UserApplicationDirectory, "Cache");
            }
        }

        private string excludingClassString;
        /// <summary>
        /// Write-only. For example, "a;;b" is split into the two entries "a" and "b".
        /// </summary>
        public string ExcludeClassString
        {
            set
            {
                excludingClassString = value;
                excludingClasses = excludingClassString.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            }
        }

        /// <summary>
        /// A value of zero or less turns off age-based deletion in DeleteExpiredCache.
        /// </summary>
        public int ExpirationDays { get; set; }
        /// <summary>
        /// Chooses between BinaryFormatter .dat files and XmlSerializer .xml files. The extension
        /// is part of the search pattern, so files of the other format are neither loaded nor
        /// deleted per server.
        /// </summary>
        private bool binaryCacheFormat;

        /// <summary>
        /// Used by ThreadProc to look up the current Server object by its UDN before browsing.
        /// </summary>
        private MediaServer.IServerManager manager = new ServerManager();

        /// <summary>
        /// The constructor always enables single-thread mode and the binary format, and it creates
        /// the cache directory if it is missing so later GetFiles calls find it.
        /// </summary>
        public LibraryAggregation()
        {
            totalCollection = new LibraryCollection();
            this.ExpirationDays = UserSettings.Instance.ExpirationDaysOfCache;
            this.ExcludeClassString = UserSettings.Instance.ExcludingClassesFromAggregation;

            singleThreadMode = true;
            threadList = new List<ThreadInfo>();
            if (singleThreadMode == true)
                threadQueue = new Queue<ThreadInfo>();
            binaryCacheFormat = true;

            if (Directory.Exists(CacheFolder) == false)
                Directory.CreateDirectory(CacheFolder);
        }

        /// <summary>
        /// Matches by UniqueDeviceName. It returns false when the server has no list entry or its
        /// thread has not started or has finished.
        /// </summary>
        public bool IsThreadAlive(MediaServer.Server server)
        {
            lock (threadList)
            {
                ThreadInfo findItem = threadList.FirstOrDefault(ts => ts.MyServer.UniqueDeviceName.Equals(server.UniqueDeviceName));
                if (findItem != null && findItem.MyThread.IsAlive == true)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Matches queued entries with == on the Server object, whereas AddServer and IsThreadAlive
        /// match on UniqueDeviceName.
        /// </summary>
        public bool IsWaitingUpdate(MediaServer.Server server)
        {
            lock (threadQueue)
            {
                if (threadQueue.FirstOrDefault(q => q.MyServer == server) != null)
                    return true;
            }
            return false;
        }

        public bool IsProcessing(MediaServer.Server server)
        {
            if (IsThreadAlive(server) == true)
                return true;
            return false;
        }
        /// <summary>
        /// Looks only at the first list entry's thread, then counts any queued server as work still
        /// pending.
        /// </summary>
        public bool IsProcessing()
        {
            lock (threadList)
            {
                if (threadList.FirstOrDefault() != null && threadList.FirstOrDefault().MyThread.IsAlive == true)
                    return true;
            }

            lock (threadQueue)
            {
                if (threadQueue.Count > 0)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Subscriptions are forwarded to totalCollection, so the handlers live on that collection
        /// and are raised by it.
        /// </summary>
        public event EventHandler<LibraryAggregatoinEventArgs> ItemAdded
        {
            add
            {
                totalCollection.ItemAdded += value;
                return;
            }
            remove
            {
                totalCollection.ItemAdded -= value;
            }
        }

        public event EventHandler<LibraryAggregatoinEventArgs> ItemRemoved
        {
            add
            {
                totalCollection.ItemRemoved += value;
                return;
            }
            remove
            {
                totalCollection.ItemRemoved -= value;
            }
        }

        /// <summary>
        /// Backing delegate for OneAggregationUpdated. Its Synchronized accessors lock on this
        /// instance, and ThreadProc_ThreadCompleted invokes it directly.
        /// </summary>
        private EventHandler oneAggregationUpdated = null;
        public event EventHandler OneAggregationUpdated
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                oneAggregationUpdated += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                oneAggregationUpdated -= value;
            }
        }

        public event EventHandler AllItemCleared
        {
            add
            {
                totalCollection.AllItemCleared += value;
                return;
            }
            remove
            {
                totalCollection.AllItemCleared -= value;
            }
        }

        /// <summary>
        /// Returns without doing anything if a server with the same UniqueDeviceName is already
        /// running or queued. Otherwise it builds a ThreadInfo whose thread is created here but
        /// started only once the entry enters threadList.
        /// </summary>
        public void AddServer(MediaServer.Server server)
        {
            lock (threadList)
            {
                if (threadList.FirstOrDefault(ts => ts.MyServer.UniqueDeviceName.Equals(server.UniqueDeviceName)) != null)
                    return;
            }

            if (singleThreadMode == true)
            {
                lock (threadQueue)
                {
                    if (threadQueue.FirstOrDefault(ts => ts.MyServer.UniqueDeviceName.Equals(server.UniqueDeviceName)) != null)
                        return;
                }
            }
            ThreadInfo newSet = new ThreadInfo();
            newSet.MyServer = server;
            // The lambda captures newSet directly, so the thread start argument is unused and
            // ThreadProc always receives this ThreadInfo. A walk that StopThread aborts still
            // raises its completion, so the next queued server is started.
            ParameterizedThreadStart threadProc = delegate(object obj)
            {
                // StopThread's Abort surfaces here as ThreadAbortException. Catching it lets the
                // entry still report completion, so the next queued server is started.
                try
                {
                    ThreadProc(newSet);
                }
                catch (ThreadAbortException)
                {
                    newSet.RaiseCompletedEvent();
                }
            };
            newSet.MyThread = new Thread(threadProc);
            newSet.CancelEvent = new ManualResetEvent(false);
            newSet.ExitEvent = new AutoResetEvent(false);

            // The handler is attached before the thread can start, so a walk that ends quickly
            // still reaches ThreadProc_ThreadCompleted.
            newSet.ThreadCompleted += new EventHandler(ThreadProc_ThreadCompleted);

            lock (threadList)
            {
                // The queue lock is taken inside the list lock, in the same order as in
                // ThreadProc_ThreadCompleted.
                if (singleThreadMode == true && threadList.Count > 0)
                {
                    lock (threadQueue)
                        threadQueue.Enqueue(newSet);
                }
                else
                {
                    threadList.Add(newSet);
                    StartThread(newSet);
                }
            }
        }

        /// <summary>
        /// Stops the server's running walk if there is one, then always clears its items from the
        /// shared collection. Cache files are deleted only when bDeleteCache is true.
        /// </summary>
        public void RemoveServer(MediaServer.Server server, bool bDeleteCache)
        {
            lock (threadList)
            {
                ThreadInfo inSet = threadList.FirstOrDefault(t => t.MyServer.UniqueDeviceName.Equals(server.UniqueDeviceName));
                if (inSet != null)
                {
                    // The entry is removed from the list before it is stopped, so the completion
                    // handler cannot find it; it still starts the next queued server.
                    threadList.Remove(inSet);
                    // Runs while threadList stays locked, so other list users can wait up to about
                    // five seconds plus the 100 ms pause.
                    StopThread(inSet);
                    inSet.MyThread = null;
                    inSet = null;
                }
            }
            ClearServer(server, bDeleteCache);
        }

        /// <summary>
        /// The queue is emptied first, so completion handlers of the walks stopped next find
        /// nothing to start. The running walks are then stopped, every item is cleared, and the
        /// cache directory is emptied.
        /// </summary>
        public void ClearAll()
        {
            lock (threadQueue)
            {
                threadQueue.Clear();
            }
            lock (threadList)
            {
                foreach (ThreadInfo set in threadList)
                    StopThread(set);
                threadList.Clear();
            }
            lock (totalCollection)
            {
                totalCollection.ClearAllItems();
            }
            // The "*" pattern matches every file in CacheFolder, and no file name equals the empty
            // exception name, so all files there are removed.
            DeleteCacheFiles("*", "");
        }

        /// <summary>
        /// Removes the shared collection's items for the server's UDN under a lock on
        /// totalCollection. With bDeleteCache true, it also deletes every cache file of that server
        /// in the current format.
        /// </summary>
        public void ClearServer(MediaServer.Server server, bool bDeleteCache)
        {
            lock (totalCollection)
            {
                totalCollection.ClearServerItems(server.UniqueDeviceName);
            }
            if (bDeleteCache == true)
                DeleteCacheFiles(GenerateCacheFileNameForSearch(server), "");
        }

        /// <summary>
        /// Linear search over the shared items by UDN and object Id. It returns null when nothing
        /// matches and takes no lock.
        /// </summary>
        public LibraryContainer Find(string UDN, string Id)
        {
            return totalCollection.Items.FirstOrDefault(lc => lc.UniqueDeviceName.Equals(UDN) && lc.Id.Equals(Id));
        }

        #region thread process member functions

        /// <summary>
        /// Throws when the entry has no thread and does nothing if the thread is already running.
        /// Both events are reset before Start, so a signal left from an earlier run cannot cancel
        /// or end the new one at once.
        /// </summary>
        private void StartThread(ThreadInfo set)
        {
            if (set.MyThread == null)
                throw new ArgumentNullException();
            if (set.MyThread.IsAlive == true)
                return;
            // As a background thread, the walk does not keep the process alive, and the lowest
            // priority keeps browsing behind other threads.
            set.MyThread.IsBackground = true;
            set.MyThread.Priority = ThreadPriority.Lowest;

            set.CancelEvent.Reset();
            set.ExitEvent.Reset();

            set.MyThread.Start();
        }

        /// <summary>
        /// Asks the walk to stop through CancelEvent and waits up to 5000 ms for ExitEvent before
        /// aborting the thread. Afterwards both events are reset and MyThread is cleared.
        /// </summary>
        private void StopThread(ThreadInfo set)
        {
            if (set.MyThread != null)
            {
                set.CancelEvent.Set();
                if (set.ExitEvent.WaitOne(5000) == false)
                {
                    set.MyThread.Abort();
                }
                Thread.Sleep(100);

                set.CancelEvent.Reset();
                set.ExitEvent.Reset();

                set.MyThread = null;
            }
        }

        /// <summary>
        /// Looks up the live server and shows a progress message. It then drops expired cache files
        /// and either adopts the cache or browses the server, and it ends by raising completion on
        /// every path.
        /// </summary>
        private void ThreadProc(object param)
        {
            ThreadInfo set = param as LibraryAggregation.ThreadInfo;

            // If the manager no longer knows the UDN, the walk ends at once and touches neither
            // the cache nor the collection.
            MediaServer.Server serverForBrowse = manager.FindByUDN(set.MyServer.UniqueDeviceName);
            if (serverForBrowse == null)
            {
                set.RaiseCompletedEvent();
                return;
            }

            LibraryCollection collection = null;
            bool isCacheExists = false;

            string strOSD = LocalizeResourceManager.GetString("STR_OSD_COLLECTING_CONTENTS");
            // The progress message is posted through the UI dispatcher, because this method runs
            // on the worker thread.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                new Action(() =>
                {
                    (Application.Current.MainWindow as Views.PeakMain).osdMain.ShowOSD(strOSD + " : " + set.MyServer.InternalDevice.FriendlyName, -1);
                }));

            logger.Log(LogLevel.INFO, "LibraryAggregation.ThreadProc ... started [{0}]", set.MyServer.InternalDevice.FriendlyName);

            // Expired files are removed before loading, so a cache older than ExpirationDays is
            // never adopted and a fresh browse follows.
            DeleteExpiredCache(set.MyServer);

            collection = LoadCacheFromFile(set.MyServer);
            if (collection != null)
            {
                isCacheExists = true;
                // A loaded cache is merged into the shared collection in one step, and that server
                // is not browsed during this walk.
                totalCollection.AddCollection(collection);

                logger.Log(LogLevel.INFO, "LibraryAggregation.ThreadProc ... Cache exist [{0} Items:{1}]", set.MyServer.InternalDevice.FriendlyName, collection.Items.Count);
            }
            else
            {
                collection = new LibraryCollection();

                logger.Log(LogLevel.INFO, "LibraryAggregation.ThreadProc ... No cache exist [{0} Items:{1}]", set.MyServer.InternalDevice.FriendlyName, collection.Items.Count);
            }

            collection.Parent = totalCollection;

            // Every call below passes isCacheExists as false. UpdateCollectionItems therefore
            // never tries UpdateItem, and it adds each plain item it finds as a new container.
            if (isCacheExists == false)
            {
                // The lowercased model name is matched by substring to pick the root containers to
                // walk. Three fixed ids are used for one family, three others for another, and the
                // standard root id "0" for all remaining models.
                string model = set.MyServer.InternalDevice.ModelName.ToLower();
                if (model.Contains("windows media player"))
                {
                    UpdateCollectionItems(ref collection, set.MyServer, serverForBrowse, "14", string.Empty, false, isCacheExists, set.CancelEvent);
                    UpdateCollectionItems(ref collection, set.MyServer, serverForBrowse, "15", string.Empty, false, isCacheExists, set.CancelEvent);
                    UpdateCollectionItems(ref collection, set.MyServer, serverForBrowse, "16", string.Empty, false, isCacheExists, set.CancelEvent);
                }
                else
                {
                    // Servers of this model are not browsed at all; completion is raised without
                    // writing or deleting cache files.
                    if (model.Contains("vaio media plus") == true)
                    {
                        set.RaiseCompletedEvent();
                        return;
                    }
                    if (model.Contains("wiselinkpro") == true || model.Contains("allshare") == true)
                    {
                        UpdateCollectionItems(ref collection, set.MyServer, serverForBrowse, "A_F", string.Empty, false, isCacheExists, set.CancelEvent);
                        UpdateCollectionItems(ref collection, set.MyServer, serverForBrowse, "I_F", string.Empty, false, isCacheExists, set.CancelEvent);
                        UpdateCollectionItems(ref collection, set.MyServer, serverForBrowse, "V_F", string.Empty, false, isCacheExists, set.CancelEvent);
                    }
                    else
                    {
                        UpdateCollectionItems(ref collection, set.MyServer, serverForBrowse, "0", string.Empty, false, isCacheExists, set.CancelEvent);
                    }
                }
            }

            // The cache is written only after a browse that was not cancelled. A stopped or
            // aborted walk leaves the previous files untouched instead of replacing them with a
            // partial list, and a loaded cache keeps its file and so its age.
            if (set.CancelEvent.WaitOne(0) == false)
            {
                if (isCacheExists == false)
                {
                    string newFileName = GenerateCacheFileName(set.MyServer);
                    SaveToCacheFile(newFileName, collection);
                    // Keeps only the file just written, so later loads find a single cache file
                    // for this server.
                    DeleteCacheFiles(GenerateCacheFileNameForSearch(set.MyServer), newFileName);
                }

                logger.Log(LogLevel.INFO, "LibraryAggregation.ThreadProc ... completed [{0} Items:{1}]", set.MyServer.InternalDevice.FriendlyName, collection.Items.Count);
            }
            else
            {
                logger.Log(LogLevel.INFO, "LibraryAggregation.ThreadProc ... canceled/error finished [{0}]", set.MyServer.InternalDevice.FriendlyName);
            }

            set.RaiseCompletedEvent();
        }

        /// <summary>
        /// Runs on the finished worker thread, because RaiseCompletedEvent invokes it there. The
        /// sender is matched by reference, since ThreadInfo does not override Equals.
        /// </summary>
        void ThreadProc_ThreadCompleted(object sender, EventArgs e)
        {
            lock (threadList)
            {
                ThreadInfo removeItem = threadList.FirstOrDefault(ts => ts.Equals(sender as ThreadInfo));
                if (removeItem != null)
                {
                    // OneAggregationUpdated is raised only for entries still in the list. A walk
                    // already removed by RemoveServer or ClearAll does not raise it.
                    threadList.Remove(removeItem);
                    if (oneAggregationUpdated != null)
                        oneAggregationUpdated(this, new EventArgs());
                    // ExitEvent is already set at this point, so StopThread returns after its 100
                    // ms pause without aborting the current thread.
                    StopThread(removeItem);
                    removeItem.MyThread = null;
                    removeItem = null;
                }
            }

            // Queued entries are taken in order, and those whose server is null or no longer valid
            // are discarded. For example, a queue of [invalid A, valid B] drops A and starts B; an
            // empty queue shows the completion message instead.
            if (singleThreadMode == true)
            {
                ThreadInfo dequeueThread;
                lock (threadList)
                lock (threadQueue)
                {
                    do
                    {
                        dequeueThread = null;
                        if (threadQueue.Count <= 0)
                            break;
                        dequeueThread = threadQueue.Dequeue();
                    }
                    while ((dequeueThread.MyServer == null) || (!dequeueThread.MyServer.IsValid()));
                    if (dequeueThread != null)
                    {
                        // The list and queue locks are held while the next thread is added and
                        // started, so IsProcessing never sees an empty list and an empty queue in
                        // between.
                        threadList.Add(dequeueThread);
                        StartThread(dequeueThread);
                    }
                    else
                    {
                        string strOSD = LocalizeResourceManager.GetString("STR_OSD_COMPLETE_CONTENTS");
                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                            new Action(() =>
                            {
                                (Application.Current.MainWindow as Views.PeakMain).osdMain.ShowOSD(strOSD);
                            }));
                    }
                }
            }
        }

        /// <summary>
        /// Browses only the first 50 direct children of the container. It returns the Id of the
        /// last non-item object in that page, or an empty string when there is none or a COM call
        /// fails.
        /// </summary>
        private string GetLastChildContainerID(MediaServer.Server serverForBrowse, string targetContainerID)
        {
            ContentDirectoryClass conDir = null;
            string results = string.Empty;

            try
            {
                conDir = serverForBrowse.GetContentDirectory();
            }
            catch (COMException)
            {
                return string.Empty;
            }

            try
            {
                string Filter = "@id,dc:title,upnp:class";
                uint StartIndex = 0;
                uint RequestCount = 50;
                uint NumberReturned = 0;
                uint TotalMatches = 0;
                uint UpdateID = 0;
                string Result = string.Empty;
                conDir.Browse(targetContainerID, "BrowseDirectChildren", Filter, StartIndex, RequestCount, "", ref Result, ref NumberReturned, ref TotalMatches, ref UpdateID);

                UPnPObjectCollectionClass objects = new UPnPObjectCollectionClass();
                Result = Helper.SanitizeDIDLLiteString(Result);
                objects.Init(Result);

                foreach (IUPnPObject o in objects)
                {
                    if (!o.Class.Contains("object.item"))
                    {
                        results = o.Id;
                    }
                }
            }
            catch (COMException)
            {
                return string.Empty;
            }
            return results;
        }

        /// <summary>
        /// Depth-first walk over one container, fetching pages of up to 50 children. Each item is
        /// recorded under a path built as the parent path, a backslash and the container title, in
        /// StoragePath when inStorageFolder is set and in LibraryPath otherwise. The result is the
        /// value set by the last child container seen, true for an excluded one, and false when
        /// there were no containers or setup failed.
        /// </summary>
        private bool UpdateCollectionItems(ref LibraryCollection collection, MediaServer.Server server, MediaServer.Server serverForBrowse, string targetID, string path, bool inStorageFolder, bool isCacheExists, ManualResetEvent cancelEvent)
        {
            bool continueUpdate = false;
            string Result = string.Empty;
            uint StartIndex = 0;
            uint RequestCount = 50;
            uint UpdateID = 0;
            uint TotalMatches = 0;
            uint NumberReturned = 0;

            if (collection == null)
                throw new ArgumentNullException();

            ContentDirectoryClass conDir = null;
            try
            {
                conDir = serverForBrowse.GetContentDirectory();
                if (conDir == null)
                    return false;
            }
            catch (COMException)
            {
                return false;
            }

            do
            {
                // Every level of recursion polls the same CancelEvent before each page, so a
                // cancel unwinds the whole tree at its next page boundary.
                if (cancelEvent.WaitOne(0) == true || conDir == null)
                    break;

                try
                {
                    string Filter = "@id,@ParentID,@refID,dc:title,upnp:album,upnp:artist,upnp:genre,dc:date,upnp:class,res,res@duration,res@size,upnp:albumArtURI";
                    // Each call fetches up to RequestCount children starting at StartIndex. The
                    // loop advances by NumberReturned until TotalMatches is reached, and ends
                    // early when a server returns zero items while reporting more matches.
                    conDir.Browse(targetID, "BrowseDirectChildren", Filter, StartIndex, RequestCount, "", ref Result, ref NumberReturned, ref TotalMatches, ref UpdateID);
                }
                catch (COMException err)
                {
                    // A failed Browse ends paging for this container only; the caller goes on with
                    // the remaining siblings.
                    logger.Log(LogLevel.CRITICAL, "Browse failed: " + err);
                    break;
                }

                UPnPObjectCollectionClass objects = null;

                try
                {
                    objects = new UPnPObjectCollectionClass();
                    objects.Init(Helper.SanitizeDIDLLiteString(Result));
                }
                catch (COMException)
                {
                    break;
                }

                if (objects == null)
                    break;

                foreach (IUPnPObject o in objects)
                {
                    // Children are split by class substring: objects whose class contains
                    // "object.item" become entries, and everything else is treated as a container
                    // to descend into.
                    if (o.Class.Contains("object.item") == true)
                    {
                        // An item with @refID refers to another item, following UPnP
                        // ContentDirectory.
                        string refId = o.GetPropertyString("@refID", 0);
                        if (string.IsNullOrEmpty(refId) == true)
                        {
                            // Without a cache every plain item is added. With a cache, the
                            // existing entry is updated first, and a new container is added only
                            // when UpdateItem reports no match.
                            if (isCacheExists == false || collection.UpdateItem(o, path, inStorageFolder) == false)
                            {
                                LibraryContainer newContainer = new LibraryContainer(server, o);
                                if (inStorageFolder == true)
                                    newContainer.StoragePath = path;
                                else
                                    newContainer.LibraryPath = path;
                                collection.AddItem(newContainer);
                            }
                        }
                        else
                        {
                            // Reference items outside storage folders are skipped. Inside one,
                            // they are added with Id replaced by the referenced id and StoragePath
                            // set, unless a cached entry was updated instead.
                            if (inStorageFolder == false || (isCacheExists == true && collection.UpdateItem(refId, path, inStorageFolder) == true))
                            {
                                continue;
                            }

                            LibraryContainer newContainer = new LibraryContainer(server, o);
                            newContainer.Id = refId;
                            newContainer.StoragePath = path;
                            collection.AddItem(newContainer);
                        }
                    }
                    else
                    {
                        bool bExcluding = false;
                        foreach (string className in excludingClasses)
                        {
                            // A container whose class contains any excluded substring is not
                            // descended into. Empty entries are dropped by the split, so an empty
                            // ExcludeClassString excludes nothing.
                            if (o.Class.Contains(className))
                                bExcluding = true;
                        }

                        if (!bExcluding)
                        {
                            // if class doesn't have subitems, continueUpdate will be false
                            continueUpdate = UpdateCollectionItems(ref collection, server, serverForBrowse, o.Id, path + "\\" + o.Title, o.Class.Contains("container.storageFolder"), isCacheExists, cancelEvent);
                        }
                        else
                        {
                            continueUpdate = true;
                        }
                    }
                }

                // For example, with TotalMatches 120 and pages of 50, 50 and 20 items, StartIndex
                // moves to 50, 100 and then 120, where the loop stops.
                StartIndex += NumberReturned;
            }
            while (NumberReturned > 0 && StartIndex < TotalMatches);

            return continueUpdate;
        }

        /// <summary>
        /// Fetches one object's metadata and recurses up through ParentID until an object whose
        /// parent is "-1", which yields the server name. A root "0" under server S and its child
        /// "Music" therefore give "S/Music". If the parent lookup returns an empty string, only the
        /// object's own title is used.
        /// </summary>
        private string GenerateFolderTreeName(MediaServer.Server server, string targetID)
        {
            string name = string.Empty;
            string parentName = string.Empty;
            string Result = string.Empty;
            uint StartIndex = 0;
            uint RequestCount = 1;
            uint NumberReturned = 0;
            uint TotalMatches = 0;
            uint UpdateID = 0;

            ContentDirectoryClass conDir = server.GetContentDirectory();
            try
            {
                conDir.Browse(targetID, "BrowseMetadata", "*", StartIndex, RequestCount, "", ref Result, ref NumberReturned, ref TotalMatches, ref UpdateID);
            }
            catch (COMException)
            {
                return string.Empty;
            }

            UPnPObjectCollectionClass objects = new UPnPObjectCollectionClass();
            objects.Init(Helper.SanitizeDIDLLiteString(Result));

            foreach (IUPnPObject o in objects)
            {
                if (o.ParentID != "-1")
                {
                    parentName = GenerateFolderTreeName(server, o.ParentID);
                    if (parentName.Length > 0)
                    {
                        name = parentName + "/" + o.Title;
                        break;
                    }
                    name = o.Title;
                    break;
                }

                name = server.Name + name;
                break;
            }

            return name;
        }

        private string GenerateCacheFileName(MediaServer.Server server)
        {
            // The file name is the sanitized UDN, an underscore, the local time as 14 digits from
            // year to second, and the format's extension. Names therefore sort by age and match
            // the search pattern below.
            return string.Format("{0}_{1:yyyyMMddHHmmss}.{2}", Helper.ReplaceInvalidFileNameChars(server.UniqueDeviceName, "-"), DateTime.Now, binaryCacheFormat ? "dat" : "xml");
        }

        private string GenerateCacheFileNameForSearch(MediaServer.Server server)
        {
            // A wildcard in place of the timestamp matches every cache file of this server in the
            // current format.
            return string.Format("{0}_*.{1}", Helper.ReplaceInvalidFileNameChars(server.UniqueDeviceName, "-"), binaryCacheFormat ? "dat" : "xml");
        }

        /// <summary>
        /// Returns the name of the first match in GetFiles order, or an empty string when the
        /// server has no cache file.
        /// </summary>
        private string FindFirstCacheFile(MediaServer.Server server)
        {
            DirectoryInfo directory = new DirectoryInfo(CacheFolder);
            FileInfo[] files = directory.GetFiles(GenerateCacheFileNameForSearch(server));
            if (files.Length > 0)
                return files[0].Name;
            return string.Empty;
        }

        /// <summary>
        /// Any read or deserialization error, including a type refused by CacheSerializationBinder,
        /// gives null, so ThreadProc browses the server again. Loaded items are pointed at the
        /// passed Server object.
        /// </summary>
        private LibraryCollection LoadCacheFromFile(MediaServer.Server server)
        {
            LibraryCollection results = null;
            string targetFileName = FindFirstCacheFile(server);
            if (targetFileName != string.Empty)
            {
                if (binaryCacheFormat == true)
                {
                    FileStream fs = new FileStream(System.IO.Path.Combine(CacheFolder, targetFileName), FileMode.Open);
                    BinaryFormatter formatter = new BinaryFormatter();
                    formatter.Binder = new CacheSerializationBinder();
                    try
                    {
                        results = new LibraryCollection();
                        // The binary file holds only the item list, matching what SaveToCacheFile
                        // writes in that format, so a new collection wraps it.
                        results.Items = (List<LibraryContainer>)formatter.Deserialize(fs);
                    }
                    catch (Exception)
                    {
                        results = null;
                    }
                    fs.Close();
                }
                else
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(LibraryCollection));
                    Stream stream = new FileStream(System.IO.Path.Combine(CacheFolder, targetFileName), FileMode.Open, FileAccess.Read);
                    try
                    {
                        results = (LibraryCollection)serializer.Deserialize(stream);
                    }
                    catch (Exception)
                    {
                        results = null;
                    }
                    stream.Close();
                }
            }
            if (results != null && results.Items != null)
                results.Items.ForEach(lc => lc.Server = server);
            return results;
        }

        /// <summary>
        /// The binary format stores only lc.Items, while XML stores the whole collection.
        /// Serialization errors are swallowed, and the stream is closed either way.
        /// </summary>
        private void SaveToCacheFile(string fileName, LibraryCollection lc)
        {
            if (binaryCacheFormat == true)
            {
                FileStream fs = new FileStream(System.IO.Path.Combine(CacheFolder, fileName), FileMode.Create);
                BinaryFormatter formatter = new BinaryFormatter();
                try
                {
                    formatter.Serialize(fs, lc.Items);
                }
                catch (Exception)
                {
                }
                fs.Close();
            }
            else
            {
                XmlSerializer serializer = new XmlSerializer(typeof(LibraryCollection));
                Stream stream = new FileStream(System.IO.Path.Combine(CacheFolder, fileName), FileMode.Create, FileAccess.Write);
                try
                {
                    serializer.Serialize(stream, lc);
                }
                catch (Exception)
                {
                }
                stream.Close();
            }
        }

        /// <summary>
        /// Deletes the files in CacheFolder that match the pattern, except the one named
        /// exceptionfile.
        /// </summary>
        private void DeleteCacheFiles(string targetFiles, string exceptionfile)
        {
            DirectoryInfo directory = new DirectoryInfo(CacheFolder);
            FileInfo[] files = directory.GetFiles(targetFiles);
            foreach (FileInfo fi in files)
            {
                if (fi.Name != exceptionfile)
                    File.Delete(System.IO.Path.Combine(CacheFolder, fi.Name));
            }
        }

        /// <summary>
        /// Deletes this server's cache files whose last write time is more than ExpirationDays
        /// before now. With 7 days, a file written 8 days ago is removed and one written 6 days ago
        /// is kept.
        /// </summary>
        private void DeleteExpiredCache(MediaServer.Server server)
        {
            DirectoryInfo directory = new DirectoryInfo(CacheFolder);
            FileInfo[] deleteFiles = directory.GetFiles(GenerateCacheFileNameForSearch(server));
            foreach (FileInfo fi in deleteFiles)
            {
                if (this.ExpirationDays > 0)
                {
                    DateTime writeTime = fi.LastWriteTime;
                    if (writeTime.CompareTo(DateTime.Now.Subtract(TimeSpan.FromDays(this.ExpirationDays))) < 0)
                    {
                        File.Delete(System.IO.Path.Combine(CacheFolder, fi.Name));
                    }
                }
            }
        }
        #endregion
    }
}
