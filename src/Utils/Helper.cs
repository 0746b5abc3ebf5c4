/*
 * Static utilities shared across the application: walking the WPF visual and logical trees for
 * children, parents and scroll viewers, choosing a local IPv4 address and putting it in place of
 * loopback hosts in URLs, and probing UPnP devices over TCP. They also clean DIDL-Lite XML, format
 * names, sizes and times, and locate a word inside a TextBlock so callers can wrap it in a
 * hyperlink. PublicAddress caches its answer in a static field that UrlCleanup reuses.
 * FindWordFromTextBlock chains a search for the first Run with a scan for the word.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Diagnostics;
using System.Windows.Controls;
using System.IO;
using System.Web;
using System.Xml;
using System.Management;
using Microsoft.Win32;
using System.Text.RegularExpressions;
using System.Net;
using System.Net.NetworkInformation;
using UPNPAVTOOLKITlib;
using MediaController.MediaRenderer;
using System.Globalization;
using System.Net.Sockets;
using UPNPLib;
using System.Reflection;
using System.Windows.Documents;


namespace MediaController.Utils
{
    static class Helper
    {
        /// <summary>
        /// Depth-first search that returns the first descendant of the requested type (derived
        /// types included) in child order. Each child is tested before its own children are
        /// searched. Returns null when nothing matches.
        /// </summary>
        public static childItem FindVisualChildNoname<childItem>(DependencyObject obj)
                where childItem : DependencyObject
        {
            for ( int i = 0; i < VisualTreeHelper.GetChildrenCount( obj ); i++ )
            {
                DependencyObject child = VisualTreeHelper.GetChild( obj, i );

                if ( child != null && child is childItem )
                    return (childItem)child;
                else
                {
                    childItem childOfChild = FindVisualChildNoname<childItem>(child);

                    if ( childOfChild != null )
                        return childOfChild;
                }
            }

            return null;
        }

        /// <summary>
        /// Same depth-first search as FindVisualChildNoname, except that a match whose Visibility
        /// is not Visible is passed over. Its children are still searched, so a visible match
        /// nested inside a hidden one can be returned.
        /// </summary>
        public static childItem FindVisualChild<childItem>( DependencyObject obj )
                                              where childItem : DependencyObject
        {
            for ( int i = 0; i < VisualTreeHelper.GetChildrenCount( obj ); i++ )
            {
                DependencyObject child = VisualTreeHelper.GetChild( obj, i );

                if ( child != null && child is childItem && ( child as FrameworkElement ).Visibility == System.Windows.Visibility.Visible )
                    return (childItem)child;
                else
                {
                    childItem childOfChild = FindVisualChild<childItem>( child );

                    if ( childOfChild != null )
                        return childOfChild;
                }


            }
            return null;
        }

        /// <summary>
        /// Cache for PublicAddress. Once set it is kept for the life of the process, so address
        /// changes after the first call are not picked up.
        /// </summary>
        private static IPAddress _publicAddress;

        /// <summary>
        /// Picks the first local host address that is not loopback, not IPv6 and not 169.254.2.2.
        /// Falls back to the IPv4 loopback so callers never receive null.
        /// </summary>
        public static IPAddress PublicAddress()
        {
            if ( _publicAddress == null )
            {
                foreach ( IPAddress address in Dns.GetHostAddresses( Dns.GetHostName() ) )
                {
                    if ( IPAddress.IsLoopback( address ) == false && address.AddressFamily != System.Net.Sockets.AddressFamily.InterNetworkV6 && address.Equals( IPAddress.Parse( "169.254.2.2" ) ) == false )
                    {
                        _publicAddress = address;
                        break;
                    }
                }

                if ( _publicAddress == null || _publicAddress == IPAddress.None )
                    _publicAddress = IPAddress.Loopback;
            }

            return _publicAddress;
        }



        public static Uri UrlCleanup( this Uri uri )
        {
            Uri uriCleaned = uri;

            // The IPv4 pattern is unanchored. The IPv6 pattern needs eight groups, each four hex
            // digits or a single 0, so shortened forms such as ::1 do not match.
            Regex regexIpV4 = new Regex( @"\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3}" );
            Regex regexIpV6 = new Regex( @"^([0-9a-fA-F]{4}|0)(\:([0-9a-fA-F]{4}|0)){7}$" );
            bool isRegexMatch = regexIpV4.IsMatch( uri.DnsSafeHost ) || regexIpV6.IsMatch( uri.DnsSafeHost );

            // Because of the && short-circuit, DNS is queried only for hosts that already look
            // like IP literals, and only the first resolved address is tested for loopback.
            if ( isRegexMatch && IPAddress.IsLoopback( Dns.GetHostAddresses( uriCleaned.DnsSafeHost )[0] ) )
            {
                UriBuilder builder = new UriBuilder( uri );
                builder.Host = PublicAddress().ToString();
                uriCleaned = builder.Uri;
            }

            return uriCleaned;
        }
        
        /// <summary>
        /// Reorders a name of the form "A: B:" into "B (a)", with the first part lowercased. For
        /// example, "MEDIA: Living Room:" gives "Living Room (media)". Names that do not match the
        /// pattern are returned as they are.
        /// </summary>
        public static string FormatFriendlyName( string name )
        {
            Regex regex = new Regex( @"(.+): (.+):", RegexOptions.Singleline );
            Match match = regex.Match( name );
            if ( match.Success )
            {
                return string.Format( "{0} ({1})", match.Result( "$2" ), match.Result( "$1" ).ToLowerInvariant() );
            }
            else
            {
                return name;
            }
        }

        /// <summary>
        /// True when the element or any logical ancestor has exactly one of the given types. Each
        /// type gets a full walk up the tree before the next is tried.
        /// </summary>
        public static bool VerifyParent( FrameworkElement element, Type[] types )
        {
            foreach ( Type type in types )
            {
                bool found = Helper.VerifyParent( element, type );
                if ( found == true )
                {
                    return found;
                }
            }

            return false;
        }

        /// <summary>
        /// Walks up the logical Parent chain comparing exact runtime types, so a subclass of the
        /// given type does not count. Every logical ancestor is expected to be a FrameworkElement,
        /// since each parent is cast to one before the recursive call.
        /// </summary>
        public static bool VerifyParent( FrameworkElement element, Type type )
        {
            if
                (
                    element.GetType() != type
                )
            {
                if
                    (
                        element.Parent != null
                    )
                {
                    return VerifyParent( ( FrameworkElement )element.Parent, type );
                }
            }
            else
            {
                return true;
            }
            return false;


        }

        /// <summary>
        /// Tries the types in the given order and returns the match for the first type that has
        /// any. Type order therefore takes priority over distance: a far ancestor of the first type
        /// beats a near one of the second.
        /// </summary>
        public static DependencyObject FindParent( this DependencyObject element, params Type[] types )
        {
            foreach ( Type type in types )
            {
                DependencyObject parent = Helper.FindParent( element, type );
                if ( parent != null )
                {
                    return parent;
                }
            }

            return null;
        }

        /// <summary>
        /// Starts at the element itself and walks up the visual tree, matching exact types. Passing
        /// the root leaves parent null, which is the not-found result.
        /// </summary>
        public static DependencyObject FindParent( this DependencyObject element, Type type )
        {
            DependencyObject parent = element;

            do
            {
                if ( parent.GetType() == type )
                {
                    break;
                }
                parent = VisualTreeHelper.GetParent( parent );
            }
            while ( parent != null );

            return parent;
        }

        /// <summary>
        /// Depth-first search for the first descendant whose exact type matches. Unlike
        /// FindVisualChildNoname, a derived type does not match.
        /// </summary>
        public static DependencyObject FindChild( DependencyObject element, Type type )
        {
            int children = VisualTreeHelper.GetChildrenCount( element );
            for ( int i = 0 ; i < children ; ++i )
            {
                DependencyObject child = VisualTreeHelper.GetChild( element, i );
                if ( child.GetType() == type )
                {
                    return child;
                }

                // A branch without a match leaves the search to the later siblings.
                if ( VisualTreeHelper.GetChildrenCount( child ) > 0 )
                {
                    DependencyObject found = Helper.FindChild( child, type );
                    if ( found != null )
                    {
                        return found;
                    }
                }
            }

            return null;
        }

        

        /// <summary>
        /// Finds the adapter whose Id, parsed as a GUID, equals the given one and returns its first
        /// IPv4 unicast address. Returns IPAddress.None when no adapter matches or it has no IPv4
        /// address.
        /// </summary>
        public static IPAddress GetIPAddressForInterface( Guid gIntf )
        {
            NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces(); // get all adapters
            foreach ( NetworkInterface gather in adapters )                // loop through all collected adapters
            {
                Guid gAdapter = new Guid( gather.Id );
                if ( gAdapter == gIntf )
                {
                    foreach ( IPAddressInformation un in gather.GetIPProperties().UnicastAddresses )
                    {
                        if ( un.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork )
                        {
                            return un.Address;
                        }
                    }
                }
            }
            return IPAddress.None;
        }

        public static IPAddress FindBestInterface( IPAddress target )
        {
            foreach ( NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces() )
            {
                foreach ( UnicastIPAddressInformation inf in ni.GetIPProperties().UnicastAddresses )
                {
                    if ( inf.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork )
                    {
                        // Byte order does not affect the result, because all three values are
                        // converted the same way and only compared after masking.
                        UInt32 ipAdd = BitConverter.ToUInt32( inf.Address.GetAddressBytes(), 0 );
                        UInt32 ipTarget = BitConverter.ToUInt32( target.GetAddressBytes(), 0 );
                        UInt32 ipMask = BitConverter.ToUInt32( inf.IPv4Mask.GetAddressBytes(), 0 );

                        if ( ( ipAdd & ipMask ) == ( ipTarget & ipMask ) )
                        {
                            return inf.Address;
                        }
                    }
                }
            }
            return IPAddress.None;
        }

        /// <summary>
        /// Opens the help page for the current UI culture through the shell's default handler, for
        /// example Help\en-US\MediaControllerHelp.htm beside the executing assembly. A missing file
        /// or failed launch is ignored without any message.
        /// </summary>
        public static void DisplayHelpFile()
        {
            try
            {
                string assemblyDirectory = System.IO.Path.GetDirectoryName( System.Reflection.Assembly.GetExecutingAssembly().Location );
                string helpFile = Path.Combine( assemblyDirectory, string.Format( @"Help\{0}\MediaControllerHelp.htm", CultureInfo.CurrentUICulture.Name ) );
                Process.Start( new ProcessStartInfo( helpFile ) { UseShellExecute = true } );
            }
            catch ( FileNotFoundException )
            {
               
            }
            catch ( System.ComponentModel.Win32Exception)
            {

            }
        }

        /// <summary>
        /// Tests reachability by opening a TCP connection to the host and port of the device's
        /// description document URL, waiting up to one second. The device must also implement
        /// IUPnPDeviceDocumentAccess; otherwise the cast fails inside the try and false is
        /// returned.
        /// </summary>
        public static bool IsDeviceAccessible( UPNPAVTOOLKITlib.IUPnPDevice device )
        {
            TcpClient TCP = new TcpClient( );
            try
            {
                UPNPLib.IUPnPDeviceDocumentAccess documentAccess = ( UPNPLib.IUPnPDeviceDocumentAccess )device;
                Uri deviceXMLURL = new Uri( documentAccess.GetDocumentURL() );
                System.IAsyncResult ar = TCP.BeginConnect( deviceXMLURL.Host, deviceXMLURL.Port, null, null );
                // Any failure, including the timeout thrown here and a refused connection that
                // EndConnect throws, makes the method return false.
                if (!(ar.AsyncWaitHandle.WaitOne( 1000 ) && ar.IsCompleted))
                {
                    throw new StandardErrorException( StandardError.Generic );
                }
                TCP.EndConnect( ar );
                return true;
            }
            catch ( Exception )
            {
                return false;
            }
            finally
            {
                // The finally block closes the client on every path, including a timed-out or
                // refused connect.
                TCP.Close( );
            }
        }

        /// <summary>
        /// Copies the children of the input's root element into a fresh DIDL-Lite root that
        /// declares the dc, upnp and default DIDL-Lite namespaces. The input root's own name and
        /// attributes are dropped.
        /// </summary>
        public static string SanitizeDIDLLiteString( string xml )
        {
            //Cleaning up wrongly escaped didl strings
            XmlDocument docDirty = new XmlDocument();
            // With no resolver, external DTDs and entities referenced by the input are not
            // fetched.
            docDirty.XmlResolver = null;
            // Input that is not well-formed XML makes LoadXml throw, and the exception reaches the
            // caller.
            docDirty.LoadXml( xml );
            string didl = "<DIDL-Lite xmlns:dc=\"http://purl.org/dc/elements/1.1/\" xmlns=\"urn:schemas-upnp-org:metadata-1-0/DIDL-Lite/\" xmlns:upnp=\"urn:schemas-upnp-org:metadata-1-0/upnp/\"></DIDL-Lite>";
            XmlDocument docClean = new XmlDocument();
            docClean.LoadXml( didl );
            docClean.DocumentElement.InnerXml = docDirty.DocumentElement.InnerXml;
            return docClean.OuterXml;
        }

        /// <summary>
        /// Replaces every character the platform disallows in file names with the given string. For
        /// example, "a:b?" with "_" gives "a_b_" on Windows.
        /// </summary>
        public static string ReplaceInvalidFileNameChars( string fileName,  string replace )
        {
            char[] invalid = Path.GetInvalidFileNameChars();
            foreach ( char c in invalid )
            {
                fileName = fileName.Replace( c.ToString(), replace );
            }
            return fileName;
        }

        /// <summary>
        /// Returns TimeSpan.Zero when the text does not parse, because TryParse sets its out value
        /// to zero on failure. For example, "01:02:03" gives 1 hour, 2 minutes and 3 seconds.
        /// </summary>
        public static TimeSpan GetTimeSpan( string timespan)
        {
            TimeSpan myTime = TimeSpan.Zero;
            TimeSpan.TryParse(timespan, out myTime);
            return myTime;
        }

        /// <summary>
        /// Uses the largest binary unit the count reaches, with up to two decimals in the current
        /// culture's format. For example, 1572864 bytes gives "1.5 MB". Counts above 0 and below
        /// 1024 show as "1 KB", and zero or negative counts stay "0 KB".
        /// </summary>
        public static string GetFileSizeString( double byteCount )
        {
            string size = "0 KB";
            if (byteCount >= 1073741824.00)
            {
                size = String.Format("{0:##.##}", byteCount/1073741824.00) + " GB";}
            else if (byteCount >= 1048576.00)
            {
                size = String.Format("{0:##.##}", byteCount/1048576.00) + " MB";}
            else if (byteCount >= 1024.00)
            {
                size = String.Format("{0:##.##}", byteCount/1024.00) + " KB";}
            else if (byteCount > 0 && byteCount < 1024.00)
            {
                size = "1 KB";}
            return size;
        }

        /// <summary>
        /// Returns the first ten characters, which is the date part for text starting yyyy-MM-dd.
        /// Text shorter than ten characters makes Substring throw ArgumentOutOfRangeException.
        /// </summary>
        public static string GetDateY_M_D( string strOrgDate )
        {
            return strOrgDate.Substring( 0, 10 );
        }

        public static IPAddress GetDeviceIPAddress( UPNPAVTOOLKITlib.IUPnPDevice device )
        {
            try
            {
                UPNPLib.IUPnPDeviceDocumentAccess documentAccess = ( UPNPLib.IUPnPDeviceDocumentAccess )device;
                Uri deviceXMLURL = new Uri( documentAccess.GetDocumentURL() );
                IPAddress[] addresses = Dns.GetHostAddresses( deviceXMLURL.Host );

                return addresses[0];
            }
            catch ( Exception )
            {
                return null;
            }
        }

        /// <summary>
        /// Extension that returns the object itself if it is a ScrollViewer, otherwise the first
        /// ScrollViewer found depth-first among its descendants. Returns null when there is none or
        /// the object is null.
        /// </summary>
        public static ScrollViewer GetScrollViewer( this DependencyObject o )
        {
            if ( o == null )
                return null;

            // Return the DependencyObject if it is a ScrollViewer
            if ( o is ScrollViewer )
                return o as ScrollViewer;

            for ( int i = 0 ; i < VisualTreeHelper.GetChildrenCount( o ) ; i++ )
            {
                var child = VisualTreeHelper.GetChild( o, i );

                var result = GetScrollViewer( child );
                if ( result != null )
                    return result;
            }

            return null;
        }

        /// <summary>
        /// Finds a word in a given TextBlock.
        /// </summary>
        /// <param name="container">The TextBlock to search in.</param>
        /// <param name="word">The word to find.</param>
        /// <param name="ptStart">The position of the first character of the word.</param>
        /// <param name="ptEnd">The position after the last character of the word.</param>
        public static bool FindWordFromTextBlock( TextBlock container, string word, out TextPointer ptStart, out TextPointer ptEnd )
        {
            // Find the start of the container
            TextPointer position = FindFirstRunInTextContainer( container );
            // When the container holds no Run, the start position is null, and the search returns
            // false with both pointers null.
            return FindWordFromPosition( position, word, out ptStart, out ptEnd );
        }

        /// <summary>
        /// Advances from the content start of a FlowDocument or TextBlock to the first position
        /// just inside a Run, so the text scan begins at real text. Any other container type, or
        /// content with no Run, gives null.
        /// </summary>
        private static TextPointer FindFirstRunInTextContainer( DependencyObject container )
        {
            TextPointer startPosition = null;
            if ( container != null )
            {
                if ( container is FlowDocument )
                {
                    startPosition = ( ( FlowDocument )container ).ContentStart;
                }
                else if ( container is TextBlock )
                {
                    startPosition = ( ( TextBlock )container ).ContentStart;
                }
                else
                {
                    return startPosition;
                }

                while ( startPosition != null )
                {
                    // An ElementStart behind the pointer together with a Run parent means the
                    // pointer has just entered a Run.
                    if ( startPosition.GetPointerContext( LogicalDirection.Backward ) == TextPointerContext.ElementStart && startPosition.Parent is Run )
                        break;

                    startPosition = startPosition.GetNextContextPosition( LogicalDirection.Forward );
                }
            }
            return startPosition;
        }

        /// <summary>
        /// Moves forward to the first text run and searches only that run, using a case-sensitive
        /// IndexOf with the current culture. A word in a later run, or one split across runs, is
        /// not found.
        /// </summary>
        private static bool FindWordFromPosition( TextPointer position, string word, out TextPointer ptStart, out TextPointer ptEnd )
        {
            ptStart = ptEnd = null;
            while ( position != null )
            {
                if ( position.GetPointerContext( LogicalDirection.Forward ) == TextPointerContext.Text )
                {
                    string text = position.GetTextInRun( LogicalDirection.Forward );
                    int index = text.IndexOf( word );

                    if ( index >= 0 )
                    {
                        // Within one run, symbol offsets equal character offsets. For example, a
                        // 10-character word at index 6 gives a start at offset 6 and an end at
                        // offset 16.
                        ptStart = position.GetPositionAtOffset( index );
                        ptEnd = position.GetPositionAtOffset( index + word.Length );
                        return true;
                    }

                    break;
                }
                position = position.GetNextContextPosition( LogicalDirection.Forward );
            }

            return false;
        }
    }



}
