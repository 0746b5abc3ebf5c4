/*
 * Fills a container of expandable folder views with hard-coded sample media entries once the
 * control has loaded. On the first Loaded event it builds two folder groups from ContentsData
 * objects and stores them in listContentsList. It then creates one UC_MovieFolder per group,
 * giving the expander the group's title and entry count and giving the inner list the group's
 * entry collection. The handler detaches itself first, so the groups are built once per control
 * instance.
 */
using System.Windows;
using System.Windows.Controls;
using MediaController.Common;
using calvirix.ControlLib.ExpanderLib;
using System.Collections.ObjectModel;

namespace MediaController.Views.ContentsListCtrl
{
    /// <summary>
    /// UC_ContentsDataContainer.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class UC_ContentsDataContainer : UserControl
    {
       
       /// <summary>
       /// Folder groups in display order; each group becomes one UC_MovieFolder in lvContainer.
       /// </summary>
       ObservableCollection<ContentsList> listContentsList   = new ObservableCollection<ContentsList>();
       /// <summary>
       /// Receives the six sample entries in the order 1, 2, 4, 5, 6, 3.
       /// </summary>
       ObservableCollection<ContentsData> myItem = new ObservableCollection<ContentsData>();

        public UC_ContentsDataContainer()
        {
            InitializeComponent();
            // The folder views are built in the Loaded handler rather than in the constructor.
            this.Loaded += new RoutedEventHandler(UC_ContentsDataContainer_Loaded);
        }


        /// <summary>
        /// Loaded can fire more than once, so the handler unhooks itself and the entries are
        /// added only once.
        /// </summary>
        void UC_ContentsDataContainer_Loaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= new RoutedEventHandler(UC_ContentsDataContainer_Loaded);

       // Entries 3 to 6 carry identical field values but are separate objects.
       ContentsData          m_contentsData1 = new ContentsData(){strFileName = "1Stand By Me.avi",IsCheck =true,mediaType = MEDIATYPE.MUSIC,strSize = "1.2 Gb",strTime = "02:04:50"};
       ContentsData          m_contentsData2 = new ContentsData(){strFileName = "2Stand By Me.avi",IsCheck =true,mediaType = MEDIATYPE.MUSIC,strSize = "1.2 Gb",strTime = "02:04:50"};
       ContentsData          m_contentsData3 = new ContentsData(){strFileName = "2Stand By Me.avi",IsCheck =true,mediaType = MEDIATYPE.MUSIC,strSize = "1.2 Gb",strTime = "02:04:50"};
       ContentsData          m_contentsData4 = new ContentsData(){strFileName = "2Stand By Me.avi",IsCheck =true,mediaType = MEDIATYPE.MUSIC,strSize = "1.2 Gb",strTime = "02:04:50"};
       ContentsData          m_contentsData5 = new ContentsData(){strFileName = "2Stand By Me.avi",IsCheck =true,mediaType = MEDIATYPE.MUSIC,strSize = "1.2 Gb",strTime = "02:04:50"};
       ContentsData          m_contentsData6 = new ContentsData(){strFileName = "2Stand By Me.avi",IsCheck =true,mediaType = MEDIATYPE.MUSIC,strSize = "1.2 Gb",strTime = "02:04:50"};




            myItem.Add(m_contentsData1);
            myItem.Add(m_contentsData2);
            myItem.Add(m_contentsData4);
            myItem.Add(m_contentsData5);
            myItem.Add(m_contentsData6);
            myItem.Add(m_contentsData3);



            // This folder gets seven references, because entry 3 is added twice at the end;
            // strFileCount is a hand-set string and is not computed from the list.
            ContentsList m_contentsList1 = new ContentsList();
            m_contentsList1.strFileCount = "7";
            m_contentsList1.strTitle = "Down Load Folder";
            m_contentsList1.listContentData.Add(m_contentsData1);
            m_contentsList1.listContentData.Add(m_contentsData2);
            m_contentsList1.listContentData.Add(m_contentsData4);
            m_contentsList1.listContentData.Add(m_contentsData5);
            m_contentsList1.listContentData.Add(m_contentsData6);
            m_contentsList1.listContentData.Add(m_contentsData3);
            m_contentsList1.listContentData.Add(m_contentsData3);
            listContentsList.Add(m_contentsList1);

            // No entries are added to this folder, although its count string says "8".
            ContentsList m_contentsList2 = new ContentsList();
            m_contentsList2.strFileCount = "8";
            m_contentsList2.strTitle = "MyDocument Folder";
            listContentsList.Add(m_contentsList2);




             // The views are added to lvContainer in the same order as listContentsList.
             foreach (ContentsList cl in listContentsList)
            {
                UC_MovieFolder uc = new UC_MovieFolder();
                // The count is copied as an int when the pair is made, so entries added to the
                // folder later do not change it.
                uc.expanderMovieFolder.DataContext = new bi<string,int>(cl.strTitle, cl.listContentData.Count);
                // The inner list shows the folder's own entry objects and not copies of them.
                uc.list.ItemsSource = cl.listContentData;
                lvContainer.Items.Add(uc);
            }

        }
    }
}
