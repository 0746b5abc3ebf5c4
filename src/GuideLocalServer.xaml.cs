/*
 * Shows the local-server guide page. When the manual launcher exists under Program Files, it turns
 * the localized user-guide phrase in the page text into a hyperlink, and a click on that link
 * starts the launcher from its own folder.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using MediaController.Utils;
using System.IO;
using System.Diagnostics;

namespace MediaController
{
    public partial class GuideLocalServer : UserControl
    {
        /// <summary>
        /// Built once from the Program Files folder of this machine; both the check and the click
        /// handler use it.
        /// </summary>
        private string _strUserGuidePath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "\\Quavilor\\QuavilorManual\\Runmanual.exe";
        public GuideLocalServer()
        {
            InitializeComponent();
            // Has to run after InitializeComponent, because it searches tbkLocalServer, which only
            // exists from then on.
            CheckUserGuide();
        }

        private void CheckUserGuide()
        {
            if (File.Exists(_strUserGuidePath))
            {
                string _strUserGuide = LocalizeResourceManager.GetString("STR_Z_USERGUIDE");

                TextPointer tpstart, tpend;

                // If the phrase does not appear in the text, no link is made and the page stays
                // plain text.
                if (Helper.FindWordFromTextBlock(tbkLocalServer, _strUserGuide, out tpstart, out tpend))
                {
                    Hyperlink hLink = new Hyperlink(tpstart, tpend);
                    hLink.Click += new RoutedEventHandler(hlink_Click);
                }
            }
        }

        void hlink_Click(object sender, RoutedEventArgs e)
        {
            // User guide
            if (File.Exists(_strUserGuidePath))
            {
                // Changes the process-wide current directory so that the bare file name given to
                // Process.Start is looked up in the manual's folder.
                Directory.SetCurrentDirectory(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "\\Quavilor\\QuavilorManual\\");
                Process.Start("runmanual.exe");
            }
        }
    }
}
