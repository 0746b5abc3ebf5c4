/*
 * Shows a summary panel whose text block gets a clickable link on the localized user-guide word,
 * but only when the manual launcher exists under Program Files. Clicking the link checks the file
 * again and starts the launcher from its own folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using MediaController.Utils;
using MediaController.Common;
using System.Net.NetworkInformation;
using System.Windows.Documents;

namespace MediaController
{
    public partial class GuideSummary : UserControl
    {
        /// <summary>
        /// The full launcher path, built from the Program Files folder; both the construction-time
        /// check and the click handler test this path.
        /// </summary>
        string _strUserGuidePath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "\\Quavilor\\QuavilorManual\\Runmanual.exe";

        public GuideSummary()
        {
            InitializeComponent();

            // userguide 링크 설정
            CheckUserGuide();
        }

        private void CheckUserGuide()
        {
            if (true == File.Exists(_strUserGuidePath))
            {
                string strUserGuide = MediaController.Utils.LocalizeResourceManager.GetString("STR_Z_USERGUIDE");
                TextPointer startPosition, endPosition;
                // The helper returns false when the localized word is not in tbkUserGuide, and
                // then the text stays plain.
                if (true == MediaController.Utils.Helper.FindWordFromTextBlock(tbkUserGuide, strUserGuide, out startPosition, out endPosition))
                {
                    // Building the Hyperlink over these two positions wraps that text range in
                    // place, so nothing else has to be inserted into the text block.
                    Hyperlink hlink = new Hyperlink(startPosition, endPosition);
                    hlink.Click += hlink_Click;
                }
            }
        }

        void hlink_Click(object sender, RoutedEventArgs e)
        {
            // This is checked again at click time, so if the launcher has been removed since
            // construction, the click does nothing.
            if (true == File.Exists(_strUserGuidePath))
            {
                // The process-wide working directory changes here so the relative executable name
                // below resolves in the manual folder; the change stays in effect afterwards.
                Directory.SetCurrentDirectory(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "\\Quavilor\\QuavilorManual\\");
                Process.Start("runmanual.exe");
            }
        }
    }
}
