/*
 * Turns the localized user-guide phrase inside two text blocks into clickable links, but only when
 * the guide executable exists under Program Files. Clicking a link starts that executable. The
 * constructor builds the visual content before searching it, so the links exist only if the file
 * was present when the control was created. The click handler checks for the file again before
 * launching.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using MediaController.Utils;
using System.Diagnostics;
using System.Windows.Markup;
using MediaController.ViewUtils;

namespace MediaController {
    public partial class GuideNetwork : UserControl {
        /// <summary>
        /// Fixed location of the guide executable, built from the Program Files folder. Both the
        /// startup check and the click handler test this path.
        /// </summary>
        private string _strUserGuidePath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "\\Quavilor\\QuavilorManual\\Runmanual.exe";

        /// <summary>
        /// Initializes a new instance of the <see cref="GuideNetwork"/> class.
        /// </summary>
        public GuideNetwork()
        {
            InitializeComponent();
            CheckUserGuide();
        }

        /// <summary>
        /// Check For User Guide and Set Links To Launch
        /// </summary>
        private void CheckUserGuide( )
        {
            if ( File.Exists( _strUserGuidePath ) )
            {
                TextPointer ptStart;
                TextPointer ptEnd;
                string strUserGuide = LocalizeResourceManager.GetString( "STR_Z_USERGUIDE" );

                // Only the first occurrence of the phrase in each text block becomes a link. A
                // block without the phrase is left unchanged.
                if ( Helper.FindWordFromTextBlock( tbkNetwork4, strUserGuide, out ptStart, out ptEnd ) )
                {
                    Hyperlink hyperlink = new Hyperlink( ptStart, ptEnd );
                    hyperlink.Click += new RoutedEventHandler( hlink_Click );
                }

                if ( Helper.FindWordFromTextBlock( tbkNetworkIntroduce, strUserGuide, out ptStart, out ptEnd ) )
                {
                    Hyperlink hyperlink = new Hyperlink( ptStart, ptEnd );
                    hyperlink.Click += new RoutedEventHandler( hlink_Click );
                }
            }
        }

        /// <summary>
        /// Start The User Guide
        /// </summary>
        private void hlink_Click( object sender, RoutedEventArgs e )
        {
            if ( File.Exists( _strUserGuidePath ) )
            {
                // Process.Start gets a bare file name, so the working directory is first switched
                // to the guide's folder. This changes the current directory for the whole process,
                // not just for the launch.
                Directory.SetCurrentDirectory( Environment.GetFolderPath( Environment.SpecialFolder.ProgramFiles ) + "\\Quavilor\\QuavilorManual\\" );
                Process.Start( "runmanual.exe" );
            }
        }
    }
}
