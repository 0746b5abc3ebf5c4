/*
 * Code-behind for a WPF content browser panel that shows one of nine list views, chosen by the
 * view model's currentViewMode, and animates most of its state changes. A change of
 * currentViewMode from the view model starts a three-stage slide: the old list moves off to the
 * right, the new one rises from a 1500-pixel top margin, and a final pass leaves only the current
 * list visible. Hiding the panel (toggle, list-count or play-now button) first drops the group
 * items or the file list downward, then slides the whole control off the bottom of the main window
 * and shows the device selector, running the play-now command at the end when asked.
 * Add-to-playlist image buttons snapshot their item into a bitmap and fly it toward the window's
 * horizontal center inside an adorner. Search text is debounced by a one-second timer, and grid
 * headers toggle the sort order of the view model's collections.
 */
using MediaController.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Controls.Primitives;
using MediaController.ViewUtils;
using MediaController.Utils;
using MediaController.Common;
using System.Windows.Data;
using Microsoft.Win32;


namespace MediaController.Views
{
    public partial class ContentSelector : UserControl
    {
        /// <summary>
        /// Created lazily by BeginSearchTimer as a one-shot, one-second timer that each text change
        /// restarts, so a search runs only after typing pauses.
        /// </summary>
        System.Timers.Timer searchTimer;

        /// <summary>
        /// Margin that group items animate to when PeakMain.bFolderMotionFlag is set; it is
        /// assigned only in the Loaded handler, so it is all zero before the control loads.
        /// </summary>
        Thickness _tkFolderViewBottomMargin;
        /// <summary>
        /// Off-screen margin (top 1500) that file lists animate to when hiding and that an incoming
        /// list starts from during a view switch; it is also assigned only in the Loaded handler.
        /// </summary>
        Thickness _tkFileviewbottomMargin;

        /// <summary>
        /// Adorners currently flying toward the playlist; SelectAnimationEventCall adds them and
        /// doubleKeyFrames_Completed removes them once their grid has faded to 0.1 opacity.
        /// </summary>
        public List<SelectAnimationAdoner> listSelectAnimationAdoner = new List<SelectAnimationAdoner>();

        /// <summary>
        /// Begin time in seconds for the fly animations; adoner_SelectedAnimation sets it to 0.5
        /// before reading it, so the margin, scale and opacity animations share the same
        /// half-second delay.
        /// </summary>
        double nC = 0.1;
        /// <summary>
        /// Set by the play-now button and read when the hide animation ends, where it decides
        /// whether InvokePlayNowCommand runs; it is cleared there afterwards.
        /// </summary>
        bool bPlayNowClicked = false;

        /// <summary>
        /// Holds the latest hide animation so that its Completed handler can unhook itself from the
        /// same instance.
        /// </summary>
        ThicknessAnimation aniHideContentSelector = null;



        /// <summary>
        /// Wires all control events. Handlers that need the view model or the margin values are
        /// attached in Loaded, because DataContext is first read there and must be a
        /// ContentSelectorViewModel by then.
        /// </summary>
        public ContentSelector()
        {
            InitializeComponent();

            ui_tgbViewContentSelector.Click += new RoutedEventHandler(ui_tgbViewContentSelector_Click);
            ui_btnListCount.Click += new RoutedEventHandler(ui_btnListCount_Click);

            ui_tbxSearchBox.TextChanged += new TextChangedEventHandler(ui_tbxSearchBox_TextChanged);
            ui_tbxSearchBox.KeyUp += new KeyEventHandler(ui_tbxSearchBox_KeyUp);
            ui_btnStartSearch.Click += new RoutedEventHandler(ui_btnStartSearch_Click);
            
            ui_btnExpandAll.Click += new RoutedEventHandler(ui_btnExpandAll_Click);
            ui_btnUnexpandAll.Click += new RoutedEventHandler(ui_btnUnexpandAll_Click);

            ui_btnPlayNow.Click += new RoutedEventHandler(ui_btnPlayNow_Click);

            ui_expSharedStorage.Click += new RoutedEventHandler(ui_expSharedStorage_Click);
          
            // Double-click adds an item to the playlist on these five lists only; a routed handler
            // is used so double clicks on templated item content reach it.
            lvContents_Photodate.AddHandler(MouseDoubleClickEvent, new RoutedEventHandler(HandleDoubleClick));
            lvContents_PhotoFolder.AddHandler(MouseDoubleClickEvent, new RoutedEventHandler(HandleDoubleClick));
            lvContents_Allfile.AddHandler(MouseDoubleClickEvent, new RoutedEventHandler(HandleDoubleClick));
            lvContents_Moviefile.AddHandler(MouseDoubleClickEvent, new RoutedEventHandler(HandleDoubleClick));
            lvContents_Musicfile.AddHandler(MouseDoubleClickEvent, new RoutedEventHandler(HandleDoubleClick));

            Application.Current.MainWindow.SizeChanged += new SizeChangedEventHandler(MainWindow_SizeChanged);
            
            this.Loaded+=new RoutedEventHandler((s,e)=>{
                // A top margin of 1500 pushes a list view far below the visible area; both values
                // feed the hide and view-switch animations.
                _tkFolderViewBottomMargin = new Thickness(0,1500,0, 0);
                _tkFileviewbottomMargin = new Thickness(20, 1500, 20, 20);
                (this.DataContext as ContentSelectorViewModel).PropertyChanged += new PropertyChangedEventHandler(ContentSelector_PropertyChanged);


                // Starts with the shared storage toggle unchecked, so the list animates down to
                // zero height.
                CloseSharedStorageList();

                
                // A handler on the routed ButtonBase.ClickEvent catches clicks bubbling up from
                // every button inside the templates, so Button_Click sees the add-to-playlist
                // image buttons without wiring each one.
                this.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(Button_Click));
            });
   
            // Space toggles the checks on the selected items of whichever list matches the current
            // view mode, whichever list raised the key.
            lvContents_Moviefile.PreviewKeyDown += new KeyEventHandler(Contents_ListView_KeyDown);
            lvContents_Moviefolder.PreviewKeyDown += new KeyEventHandler(Contents_ListView_KeyDown);
            lvContents_Musicfolder.PreviewKeyDown += new KeyEventHandler(Contents_ListView_KeyDown);
            lvContents_Musicfile.PreviewKeyDown += new KeyEventHandler(Contents_ListView_KeyDown);
            lvContents_album.PreviewKeyDown += new KeyEventHandler(Contents_ListView_KeyDown);
            lvContents_Photodate.PreviewKeyDown += new KeyEventHandler(Contents_ListView_KeyDown);
            lvContents_PhotoFolder.PreviewKeyDown += new KeyEventHandler(Contents_ListView_KeyDown);
            lvContents_Allfile.PreviewKeyDown += new KeyEventHandler(Contents_ListView_KeyDown);
            lvContents_Allfolder.PreviewKeyDown += new KeyEventHandler(Contents_ListView_KeyDown);
        }

        private void CloseSharedStorageListWhenMenuclick()
        {
        }

        /// <summary>
        /// Calls the toggle's click handler directly with null arguments; the handler reads only
        /// IsChecked, so with it false the list animates to height 0.
        /// </summary>
        private void CloseSharedStorageList()
        {
            ui_expSharedStorage.IsChecked = false;
            ui_expSharedStorage_Click(null, null);
        }

        private void MainWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        #region Events

        /// <summary>
        /// Button Click Event, used mostly for showing adaption effect of the selected button.
        /// Especially focused on the effect to the playlist, when it is clicked the effect should be animated
        /// to the playlist manupulator.
        /// </summary>
        /// <param name="sender">bypass actually. just for compatible.</param>
        /// <param name="e">validated source is verified, if it is ImageButton then sent playlist effect.</param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Only ImageButtons with one of four names react. Each branch renders a snapshot of
            // part of the clicked item at 96 DPI and passes it, with a vertical offset, to
            // SelectAnimationEventCall; every other click passes through untouched.
            ImageButton imgBtn = (e.OriginalSource as ImageButton);
            if (imgBtn != null)
            {
                if (imgBtn.Name == "ui_btnFolderItemAddToPlayList") /////Folder 그룹재생 버튼 클릭시
                {
                    // The button's grandparent is taken as the Grid whose size sets the bitmap,
                    // while only the button's DockPanel parent is drawn into it.
                    Grid visualParent = (imgBtn.Parent as FrameworkElement).Parent as Grid;

                    RenderTargetBitmap bitmap = null;
                    bitmap = new RenderTargetBitmap((int)visualParent.ActualWidth, (int)visualParent.ActualHeight, 96, 96, PixelFormats.Pbgra32);
                    bitmap.Render(imgBtn.Parent as DockPanel);

                    //animation started.
                    Image _img = new Image();
                    _img.Tag = new Thickness(0, -4, 0, -5);
                    _img.Source = bitmap;
                    SelectAnimationEventCall(visualParent, _img, -14);
                }
                else if (imgBtn.Name == "ui_btnAddAllToPlayList") /////Folder 그룹재생 버튼 클릭시
                {
                    // The nearest Border ancestor sets the bitmap size; the DockPanel holding the
                    // button is both drawn and used as the element the flight starts from.
                    Border visualParent = Helper.FindParent(imgBtn, typeof(Border)) as Border;

                    RenderTargetBitmap bitmap = null;
                    bitmap = new RenderTargetBitmap((int)visualParent.ActualWidth, (int)visualParent.ActualHeight, 96, 96, PixelFormats.Pbgra32);
                    bitmap.Render(imgBtn.Parent as DockPanel);

                    //animation started.
                    Image _img = new Image();
                    _img.Source = bitmap;
                    SelectAnimationEventCall(imgBtn.Parent as DockPanel, _img, -14);
                }
                else if (imgBtn.Name == "ui_btnAddSinglePhotoItem") /////photo 단일 재생 버튼 클릭시
                {
                    StackPanel visualParent = Helper.FindParent(imgBtn, typeof(StackPanel)) as StackPanel;
                    RenderTargetBitmap bitmap = null;

                    // The second child of the nearest StackPanel ancestor is the Grid that is both
                    // drawn and used as the start element; this branch alone uses a positive
                    // offset of 20 and a negative top margin on the image.
                    Grid visualItemChild = visualParent.Children[1] as Grid;
                    bitmap = new RenderTargetBitmap((int)visualItemChild.ActualWidth, (int)visualItemChild.ActualHeight, 96, 96, PixelFormats.Pbgra32);
                    bitmap.Render(visualItemChild);

                    //animation started.
                    Image _img = new Image();
                    _img.Margin = new Thickness(0, -34, 0, 34);
                    _img.Source = bitmap;
                    SelectAnimationEventCall(visualItemChild, _img, 20);
                }
                else if (imgBtn.Name == "ui_btnAddToPlayList") /////리스트뷰 단일 재생 버튼 클릭시
                {
                    //let's find frameworkelement that has a image file when this button had been clicked, 
                    //upon thatd we can get listviewitem and container of item.
                    //That is listviewitem parent stackpanel until find 'badgeITemcontainer' textblock name and save the image as pixelformat.
                    FrameworkElement parent = imgBtn.Parent as FrameworkElement;
                    // The bitmap is sized to the whole ListViewItem but draws only the first
                    // Border found inside it, and the flight starts from the item.
                    ListViewItem listviewItemParent = Helper.FindParent(imgBtn, typeof(ListViewItem)) as ListViewItem;
                    Border img = Helper.FindChild(listviewItemParent, typeof(Border)) as Border;
                    RenderTargetBitmap bitmap = null;
                    bitmap = new RenderTargetBitmap((int)listviewItemParent.ActualWidth, (int)listviewItemParent.ActualHeight, 96, 96, PixelFormats.Pbgra32);
                    bitmap.Render(img);

                    Image _img = new Image();
                    _img.Source = bitmap;
                    SelectAnimationEventCall(listviewItemParent, _img, -14);
                }
            }

        }


             /// <summary>
             /// Puts an adorner showing the snapshot over fe on the adorner layer of ui_cvInter and
             /// raises SelectedEvent on it with the distance the snapshot should travel;
             /// adoner_SelectedAnimation reads the same nXPosition and nYPosition back from a
             /// SelectAnimationEventArgs.
             /// </summary>
             void SelectAnimationEventCall(FrameworkElement fe, Image imgBrush, double nOffSetY)
        {
            SelectAnimationAdoner adoner = new SelectAnimationAdoner(fe, imgBrush);
            // Handled once only, since adoner_SelectedAnimation unsubscribes itself.
            adoner.SelectedAnimation += new RoutedEventHandler(adoner_SelectedAnimation);
            listSelectAnimationAdoner.Add(adoner);

            AdornerLayer aLayer = AdornerLayer.GetAdornerLayer(ui_cvInter);
            aLayer.Add(adoner);

            GeneralTransform gf = null;
            // Position of fe's top-left corner in main-window coordinates.
            gf = fe.TransformToVisual(Application.Current.MainWindow);

            Point ptControl = gf.Transform(new Point(0, 0));

            SelectAnimationEventArgs args = new SelectAnimationEventArgs(SelectAnimationAdoner.SelectedEvent);

            // nXPos is the horizontal distance from fe's center to the window's center: half the
            // window width, minus fe's left edge, minus half its width. Example: width 1200, fe at
            // X 100 and 200 wide gives 600 - 100 - 100 = 400.
            double nXPos = Application.Current.MainWindow.ActualWidth / 2;

            nXPos -= ptControl.X;

            nXPos -= (fe.ActualWidth / 2);

            args.nXPosition = nXPos;
            // Vertical travel is fe's top plus the branch offset, e.g. Y 300 with offset -14 gives
            // 286; adoner_SelectedAnimation moves the snapshot up by that amount.
            args.nYPosition = ptControl.Y + nOffSetY;


            adoner.RaiseEvent(args);
        }

        /// <summary>
        /// Sender and event args are not used, so CloseSharedStorageList can pass nulls. When
        /// checked, the shared directory list opens to 34 pixels per entry, capped by the space
        /// left in ui_dockLeft; when unchecked it shrinks to 0. Both animate Height over 0.3
        /// seconds with a fast-start spline.
        /// </summary>
        void ui_expSharedStorage_Click(object sender, RoutedEventArgs e)
        {
            DoubleAnimationUsingKeyFrames doubleKeyFrames;
            SplineDoubleKeyFrame moveDoubleKeyFrames;

            if (ui_expSharedStorage.IsChecked == true)
            {
                // Room left for the list once the settings button and the toggle itself are taken
                // out of the left dock's height.
                double itemHeight = ui_dockLeft.ActualHeight - (ui_btnSharedContentSettings.ActualHeight + ui_expSharedStorage.ActualHeight);

                double sharedlistHeight = ui_lbxSharedDirectoryList.Items.Count * 34;
                // Example: 12 entries want 408 pixels; with 350 available the list gets 350 - 20 =
                // 330.
                if (itemHeight < sharedlistHeight)
                {
                    sharedlistHeight = itemHeight - 20;


                }

                doubleKeyFrames = new DoubleAnimationUsingKeyFrames();
                moveDoubleKeyFrames = new SplineDoubleKeyFrame(sharedlistHeight, TimeSpan.FromSeconds(0.3), new KeySpline(0.0, 1.0, 1.0, 1.0));
                doubleKeyFrames.KeyFrames.Add(moveDoubleKeyFrames);
                // Grid.HeightProperty is the shared FrameworkElement height property, so this
                // animates the ListBox's own Height.
                ui_lbxSharedDirectoryList.BeginAnimation(Grid.HeightProperty, doubleKeyFrames);
            }
            else
            {
                doubleKeyFrames = new DoubleAnimationUsingKeyFrames();
                moveDoubleKeyFrames = new SplineDoubleKeyFrame(0, TimeSpan.FromSeconds(0.3), new KeySpline(0.0, 1.0, 1.0, 1.0));
                doubleKeyFrames.KeyFrames.Add(moveDoubleKeyFrames);
                ui_lbxSharedDirectoryList.BeginAnimation(Grid.HeightProperty, doubleKeyFrames);
            }
        }

        void Contents_ListView_KeyDown(object sender, KeyEventArgs e)
        {
            // With nothing selected the loops below leave every item untouched.
            if (e.Key == Key.Space)
            {
                ListView curListView=null;
                switch((this.DataContext as ContentSelectorViewModel).currentViewMode)
                {
                    case CURRENTVIEWMODE.MOVIEFOLDER:
                        curListView = lvContents_Moviefolder;
                        break;
                    case CURRENTVIEWMODE.MOVIEFILE:
                        curListView = lvContents_Moviefile;
                        break;
                    case CURRENTVIEWMODE.MUSICFOLDER:
                         curListView = lvContents_Musicfolder;
                        break;
                    case CURRENTVIEWMODE.MUSICALBUM:
                         curListView = lvContents_album;
                        break;
                    case CURRENTVIEWMODE.MUSICFILE:
                         curListView = lvContents_Musicfile;
                        break;
                    case CURRENTVIEWMODE.PHOTODATE:
                         curListView = lvContents_Photodate;
                        break;
                    case CURRENTVIEWMODE.PHOTOFOLDER:
                         curListView = lvContents_PhotoFolder;
                        break;
                    case CURRENTVIEWMODE.ALLFILE:
                         curListView = lvContents_Allfile;
                        break;
                    case CURRENTVIEWMODE.ALLFOLDER:
                         curListView = lvContents_Allfolder;
                        break;
                    default:
                        return;
                }
                // If every selected item is checked, all become unchecked; if any is unchecked,
                // all become checked. The first loop clears checks until it meets an unchecked
                // item, and the second loop then rechecks everything. Example: checked then
                // unchecked: the first is cleared, the loop stops, and both end up checked.
                bool _chked = true;
                foreach (LibraryContainerViewModel item in curListView.SelectedItems)
                {
                    if (!item.IsItemChecked)
                    {
                        _chked = false;
                        break;
                    }
                    else
                        item.IsItemChecked = false;
                }
                if (!_chked)
                {
                    foreach (LibraryContainerViewModel item in curListView.SelectedItems)
                    {
                        item.IsItemChecked = true;
                    }
                }
                // Handled, so the ListView does not also act on Space and change the selection.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Runs when a fly animation's margin ends. It clears ui_cvInter and takes off the adorner
        /// layer every adorner whose grid sits at the 0.1 end opacity held by the fade; from the
        /// list it removes the entry at the last matching index.
        /// </summary>
        void doubleKeyFrames_Completed(object sender, EventArgs e)
        {
            (sender as AnimationClock).Completed -= new EventHandler(doubleKeyFrames_Completed);

            ui_cvInter.Children.Clear();


            int nIndex = -1;
            foreach (SelectAnimationAdoner adoner in listSelectAnimationAdoner)
            {
                if (adoner._gridLayout.Opacity == 0.1)
                {
                    nIndex = listSelectAnimationAdoner.IndexOf(adoner);
                    AdornerLayer aLayer = AdornerLayer.GetAdornerLayer(ui_cvInter);
                    aLayer.Remove(adoner);
                }
            }
            if (nIndex > -1)
                listSelectAnimationAdoner.RemoveAt(nIndex);
        }

        /// <summary>
        /// Builds the flight for one snapshot: after a 0.5-second delay its grid moves for one
        /// second by nXPosition to the right and nYPosition upward while shrinking and fading to
        /// 0.1 around its center. Completion of the margin animation triggers cleanup in
        /// doubleKeyFrames_Completed.
        /// </summary>
        void adoner_SelectedAnimation(object sender, RoutedEventArgs e)
        {
            (sender as SelectAnimationAdoner).SelectedAnimation -= new RoutedEventHandler(adoner_SelectedAnimation);
            Grid gridLayout = (sender as SelectAnimationAdoner)._gridLayout;
            ThicknessAnimationUsingKeyFrames thicknessKeyFrame = new ThicknessAnimationUsingKeyFrames();
            thicknessKeyFrame.FillBehavior = FillBehavior.HoldEnd;
            // Left +x with right -x shifts the grid without resizing it, and top -y with bottom +y
            // lifts it. Example: x 400, y 286 gives Thickness(400, -286, -400, 286).
            SplineThicknessKeyFrame moveThicknessKeyFrames = new SplineThicknessKeyFrame(new Thickness((e as SelectAnimationEventArgs).nXPosition, -(e as SelectAnimationEventArgs).nYPosition, -(e as SelectAnimationEventArgs).nXPosition, (e as SelectAnimationEventArgs).nYPosition), TimeSpan.FromSeconds(1.0), new KeySpline(0.0, 1.0, 1.0, 1.0));
            // Assigns 0.5 to nC and uses it as the begin time, so the double animation below
            // starts together with this one.
            thicknessKeyFrame.BeginTime = TimeSpan.FromSeconds(nC = 0.5);
            gridLayout.RenderTransformOrigin = new Point(0.5, 0.5);

            // A fresh ScaleTransform is needed so that ScaleX and ScaleY can be animated; the
            // 0.5,0.5 origin keeps the shrink centered.
            gridLayout.RenderTransform = new ScaleTransform();

            thicknessKeyFrame.KeyFrames.Add(moveThicknessKeyFrames);

            // One timeline drives ScaleX, ScaleY and Opacity alike to 0.1.
            DoubleAnimationUsingKeyFrames doubleKeyFrames = new DoubleAnimationUsingKeyFrames();
            doubleKeyFrames.BeginTime = TimeSpan.FromSeconds(nC);
            SplineDoubleKeyFrame moveDoubleKeyFrames = new SplineDoubleKeyFrame(0.1, TimeSpan.FromSeconds(1.0), new KeySpline(0.0, 1.0, 1.0, 1.0));
            doubleKeyFrames.KeyFrames.Add(moveDoubleKeyFrames);
            thicknessKeyFrame.Completed += new EventHandler(doubleKeyFrames_Completed);

            gridLayout.RenderTransform.BeginAnimation(ScaleTransform.ScaleXProperty, doubleKeyFrames);
            gridLayout.RenderTransform.BeginAnimation(ScaleTransform.ScaleYProperty, doubleKeyFrames);
            gridLayout.BeginAnimation(Grid.OpacityProperty, doubleKeyFrames);
            gridLayout.BeginAnimation(Grid.MarginProperty, thicknessKeyFrame);

        }
        /// <summary>
        /// On a change of currentViewMode, shows only the old and new lists, hides the new one at
        /// the off-screen margin, and slides the old one right by the window width over 0.8
        /// seconds; TkKeyFrames_Completed continues the sequence.
        /// </summary>
        void ContentSelector_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "currentViewMode")
            {
                // Change items visibility
                ListView oldLV = GetOldListView();
                // The new list is looked up through the main window's uc_ContentSelector.
                ListView newLV = (Application.Current.MainWindow as PeakMain).uc_ContentSelector.GetCurrentListView();
                foreach (FrameworkElement fe in ui_gridListViewGroup.Children)
                {
                    // Every list except the old and the current one is hidden for the transition.
                    if (fe != GetCurrentListView()
                        
                        && fe != GetOldListView()
                        )
                    {
                        fe.Visibility = Visibility.Hidden;
                    }
                    else
                        fe.Visibility = Visibility.Visible;
                }


        StackPanel spGroups = (StackPanel)Helper.FindChild(newLV, typeof(StackPanel));

                oldLV.Visibility = Visibility.Visible;
                // Kept hidden until the old list has left; the 1500 top margin is where it starts
                // rising from.
                newLV.Visibility = Visibility.Hidden;
                newLV.Margin = _tkFileviewbottomMargin;

                ThicknessAnimationUsingKeyFrames tkFileKeyFrams = new ThicknessAnimationUsingKeyFrames();
                // FillBehavior.Stop drops the animated margin when the animation is done;
                // TkKeyFrames_Completed then assigns an off-screen margin to the old list.
                tkFileKeyFrams.FillBehavior = FillBehavior.Stop;
                tkFileKeyFrams.Completed += new EventHandler(TkKeyFrames_Completed);
                // The target keeps the old top and bottom but offsets left by +width and right by
                // -width, which moves the list one window width to the right.
                SplineThicknessKeyFrame moveTkFileKeyFrames = new SplineThicknessKeyFrame(new Thickness(Application.Current.MainWindow.ActualWidth, oldLV.Margin.Top,
                    -Application.Current.MainWindow.ActualWidth, oldLV.Margin.Bottom), TimeSpan.FromSeconds(0.8), new KeySpline(0.0, 1.0, 1.0, 1.0));
                tkFileKeyFrams.KeyFrames.Add(moveTkFileKeyFrames);
                oldLV.BeginAnimation(ListView.MarginProperty, tkFileKeyFrams);
            }
        }

        /// <summary>
        /// Second stage: parks the old list at the 1500 top margin, shows the new list, and
        /// animates its margin to 20 on every side over 0.5 seconds.
        /// </summary>
        void TkKeyFrames_Completed(object sender, EventArgs e)
        {
            ListView oldLvToBeShow = GetOldListView();
            oldLvToBeShow.Margin = _tkFileviewbottomMargin;
            ListView newLv = (Application.Current.MainWindow as PeakMain).uc_ContentSelector.GetCurrentListView();
            newLv.Visibility = Visibility.Visible;
            ThicknessAnimationUsingKeyFrames thicknessKeyFrames = new ThicknessAnimationUsingKeyFrames();
            thicknessKeyFrames.Completed += new EventHandler(KeyFrames_Completed);
            // With Stop the margin would jump back to its 1500 base value at the end, so
            // KeyFrames_Completed assigns 20 directly.
            thicknessKeyFrames.FillBehavior = FillBehavior.Stop;
            SplineThicknessKeyFrame moveThicknessKeyFrames = new SplineThicknessKeyFrame(new Thickness(20, 20, 20, 20), TimeSpan.FromSeconds(0.5), new KeySpline(0.0, 1.0, 1.0, 1.0));
            thicknessKeyFrames.KeyFrames.Add(moveThicknessKeyFrames);
            newLv.BeginAnimation(ListView.MarginProperty, thicknessKeyFrames);
        }

        /// <summary>
        /// Final stage: leaves only the current list visible and fixes its margin at 20 on each
        /// side, the value the animation ended on.
        /// </summary>
        void KeyFrames_Completed(object sender, EventArgs e)
        {
            foreach (FrameworkElement fe in ui_gridListViewGroup.Children)
            {
                if (fe == GetCurrentListView())
                {
                    fe.Visibility = Visibility.Visible;
                }
                else
                    fe.Visibility = Visibility.Hidden;
            }
            ListView currentListView = GetCurrentListView();
            currentListView.Margin = new Thickness(20, 20, 20, 20);
        }

        void ui_btnPlayNow_Click(object sender, RoutedEventArgs e)
        {
            // The flag is read when the hide sequence finishes, so the play-now command runs only
            // after the panel is hidden.
            bPlayNowClicked = true;
            ui_tgbViewContentSelector_Click(null, null);
        }

        void ui_btnUnexpandAll_Click(object sender, RoutedEventArgs e)
        {
            // Collapses every group Expander in the current list; the three file views are
            // excluded by IsExpandableListView.
            if (!IsExpandableListView())
                return;

            ListView currentListView = GetCurrentListView();
            // The first StackPanel inside the list view is taken as the panel holding the
            // GroupItems; without one there is nothing to collapse.
            StackPanel spGroups = (StackPanel)Helper.FindChild(currentListView, typeof(StackPanel));
            if (spGroups == null)
            {
                return;
            }
            Expander exp;
            foreach (GroupItem o in spGroups.Children)
            {
                exp = (Expander)Helper.FindChild(o, typeof(Expander));
                exp.IsExpanded = false;
            }
        }

        void ui_btnExpandAll_Click(object sender, RoutedEventArgs e)
        {
            // Same walk as ui_btnUnexpandAll_Click, but opens every group Expander.
            if (!IsExpandableListView())
                return;
            ListView currentListView = GetCurrentListView();
            StackPanel spGroups = (StackPanel)Helper.FindChild(currentListView, typeof(StackPanel));
            if (spGroups == null)
            {
                return;
            }
            Expander exp;
            foreach (GroupItem o in spGroups.Children)
            {
                exp = (Expander)Helper.FindChild(o, typeof(Expander));
                
                exp.IsExpanded = true;
            }
        }

        void ui_btnListCount_Click(object sender, RoutedEventArgs e)
        {
            // Hides the panel the same way as the toggle, without the play-now step.
            ui_tgbViewContentSelector_Click(null, null);
        }

        void ui_tgbViewContentSelector_Click(object sender, RoutedEventArgs e)
        {
            // Starts hiding the panel: plays a sound and sets the main window state to
            // DEVICESELECTOR, then animates either the group items or the whole file list downward
            // before hideContentListAnimation slides the control away.
            DefineClass.PlaySoundEffect(MediaController.Common.SOUND_EFFECT.APPMODE_GROW_DOWN);
            (((Application.Current.MainWindow as PeakMain))).currentState=MAINWINDOWSTATE.DEVICESELECTOR;
            // A StackPanel inside the current list means grouped content; null means a flat file
            // list, which takes the else branch.
            StackPanel spGroups = (StackPanel)Helper.FindChild(GetCurrentListView(), typeof(StackPanel));
            if (spGroups != null)
            {
                int maxCount = 15;
                // With no groups it skips straight to hiding the control.
                if (spGroups.Children.Count == 0)
                {
                    TKeyFrames_Completed(null, null);
                    return;
                }
                // At most the first 15 group items animate. Example: 40 groups gives indices 14
                // down to 0; 6 groups gives 5 down to 0.
                if (spGroups.Children.Count < maxCount)
                    maxCount = spGroups.Children.Count;
                // All these animations start at once with no begin offset; the one on index 0,
                // created last, is the one whose completion starts hideContentListAnimation.
                for (int t = maxCount-1; t >= 0; t--)
                {
                    ThicknessAnimationUsingKeyFrames thicknessKeyFrame = new ThicknessAnimationUsingKeyFrames();
                    if (t == 0)
                        thicknessKeyFrame.Completed += new EventHandler(TKeyFrames_Completed);
                    thicknessKeyFrame.FillBehavior = FillBehavior.HoldEnd;
                    SplineThicknessKeyFrame moveThicknessKeyFrames = null;
                    // PeakMain.bFolderMotionFlag chooses between dropping each group to the 1500
                    // top margin and settling it at a 20-pixel bottom margin.
                    if (PeakMain.bFolderMotionFlag)
                        moveThicknessKeyFrames = new SplineThicknessKeyFrame(_tkFolderViewBottomMargin, TimeSpan.FromSeconds(0.5));
                    else
                        moveThicknessKeyFrames = new SplineThicknessKeyFrame(new Thickness(0, 0, 0, 20), TimeSpan.FromSeconds(0.5));
                    thicknessKeyFrame.KeyFrames.Add(moveThicknessKeyFrames);
                    spGroups.Children[t].BeginAnimation(GroupItem.MarginProperty, thicknessKeyFrame);
                }
            }
            else
            {
                // For a flat file list the margin animates to the off-screen file margin;
                // FileskeyFrames_Complated then fixes the margin and starts hiding the control.
                ThicknessAnimationUsingKeyFrames tkFileKeyFrams = new ThicknessAnimationUsingKeyFrames();
                tkFileKeyFrams.Completed += new EventHandler(FileskeyFrames_Complated);
                tkFileKeyFrams.FillBehavior = FillBehavior.Stop;
                SplineThicknessKeyFrame moveTkFileKeyFrames = new SplineThicknessKeyFrame(_tkFileviewbottomMargin, TimeSpan.FromSeconds(0.5),new KeySpline(0.0, 1.0, 1.0, 1.0));
                tkFileKeyFrams.KeyFrames.Add(moveTkFileKeyFrames);
                GetCurrentListView().BeginAnimation(ListView.MarginProperty, tkFileKeyFrams);
            }
        }

        private void FileskeyFrames_Complated(object sender, EventArgs e)
        {
            (sender as AnimationClock).Completed -= new EventHandler(FileskeyFrames_Complated);
            // Because the animation uses Stop, the margin is set here explicitly to a top of 500
            // so the list does not return to its base margin before the control slides away.
            GetCurrentListView().Margin = new Thickness(20, 500, 20, 20);
            hideContentListAnimation();
        }


        void TKeyFrames_Completed(object sender, EventArgs e)
        {
            // Runs after the animation on group index 0 ends, or directly when there are no
            // groups.
            hideContentListAnimation();
        }

        private void hideContentListAnimation()
        {

            // Makes the device selector visible, then slides the whole content selector from a -60
            // top margin to a top equal to the window height (bottom minus that height), moving it
            // off the window over 0.5 seconds; the default HoldEnd keeps it at that end value.
            aniHideContentSelector = new ThicknessAnimation();
            aniHideContentSelector.Duration = TimeSpan.FromSeconds(0.5);
            aniHideContentSelector.From = new Thickness(0, -60, 0, 0);
            aniHideContentSelector.To = new Thickness(0, (Application.Current.MainWindow as PeakMain).ActualHeight, 0, -(Application.Current.MainWindow as PeakMain).ActualHeight);
            (Application.Current.MainWindow as PeakMain).uc_ContentSelector.Margin = aniHideContentSelector.From.Value;
            (Application.Current.MainWindow as PeakMain).uc_DeviceSelector.Visibility = Visibility.Visible;


            // aniHideContentSelector_Completed removes this handler from the same instance when it
            // runs.
            aniHideContentSelector.Completed += new EventHandler(aniHideContentSelector_Completed);

            (Application.Current.MainWindow as PeakMain).uc_ContentSelector.BeginAnimation(ContentSelector.MarginProperty, aniHideContentSelector);
        }

        void aniHideContentSelector_Completed(object sender, EventArgs e)
        {
            //여러번 클릭을 대비해서 Unhook, 안전장치.
            aniHideContentSelector.Completed -= new EventHandler(aniHideContentSelector_Completed);

            // The device list is reached by layout position: the second child of the device
            // selector's root Grid is a ScrollViewer whose StackPanel content holds the devices.
            // Children of other types are skipped, and each DeviceControl whose sc_MoveArea is
            // scaled above 1 runs hide_ContentListAnimation.
            for(int i=0;i<((((Application.Current.MainWindow as PeakMain).uc_DeviceSelector.Content as Grid).Children[1] as ScrollViewer).Content as StackPanel).Children.Count;i++)
            {
                if ((((((Application.Current.MainWindow as PeakMain).uc_DeviceSelector.Content as Grid).Children[1] as ScrollViewer).Content as StackPanel).Children[i] is Views.DeviceControl.DeviceControl))
                {
                    Views.DeviceControl.DeviceControl dc = ((((((Application.Current.MainWindow as PeakMain).uc_DeviceSelector.Content as Grid).Children[1] as ScrollViewer).Content as StackPanel).Children[i]) as Views.DeviceControl.DeviceControl);
                    if (dc.sc_MoveArea.ScaleX > 1)
                        dc.hide_ContentListAnimation();
                }
            }

            (Application.Current.MainWindow as PeakMain).uc_ContentSelector.Visibility = Visibility.Hidden;
            // Play-now runs only here, after the control has been hidden, and only when that
            // button started the sequence.
            if (bPlayNowClicked)
            {
                (this.DataContext as ContentSelectorViewModel).InvokePlayNowCommand();
            }
            // Reset so that a later hide from the toggle or list-count button does not trigger
            // play-now.
            bPlayNowClicked = false;

        }



        #region Search Event Handlers

        private void ui_tbxSearchBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Each keystroke restarts the one-second timer, so a pause in typing triggers one
            // search. Example: three letters typed within a second give a single search one second
            // after the last one.
            BeginSearchTimer();
        }

        private void ui_tbxSearchBox_KeyUp(object sender, KeyEventArgs e)
        {
            // Enter and the search button search at once without waiting for the timer.
            if (e.Key == Key.Return)
                (this.DataContext as ContentSelectorViewModel).SearchContents(ui_tbxSearchBox.Text);
        }

        private void ui_btnStartSearch_Click(object sender, RoutedEventArgs e)
        {
            (this.DataContext as ContentSelectorViewModel).SearchContents(ui_tbxSearchBox.Text);
        }

        #endregion

        #region Search Timer Control

        private void BeginSearchTimer()
        {
            // The timer is created once with AutoReset off, so it fires a single Elapsed per
            // start; Stop then Start resets the full one-second wait.
            if (searchTimer == null)
            {
                // first, create the timer
                searchTimer = new System.Timers.Timer();
                searchTimer.Interval = 1000;
                searchTimer.Enabled = false;
                searchTimer.AutoReset = false;
                searchTimer.Elapsed += new System.Timers.ElapsedEventHandler(SearchTimer_Elapsed);
            }

            searchTimer.Stop();
            searchTimer.Start(); // restart will do an internal stop, then start
        }

        private void StopSearchTimer()
        {
            if (searchTimer != null)
                searchTimer.Stop();
        }


        private void SearchTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            //This method runs on a different thread, go back to the UI
            StopSearchTimer();
            // Stopping first keeps the one-shot timer idle until the next keystroke; Invoke blocks
            // this timer thread until the search call returns on the dispatcher.
            Application.Current.Dispatcher.Invoke((Action)delegate()
            {
                (this.DataContext as ContentSelectorViewModel).SearchContents(ui_tbxSearchBox.Text);
            });
        }

        #endregion

        /// <summary>
        /// Expand All, Unexpand All Button을 사용할지 여부를 불가 여부를 판단
        /// </summary>
        private bool IsExpandableListView()
        {
            CURRENTVIEWMODE curVM = (this.DataContext as ContentSelectorViewModel).currentViewMode;

            // Every view mode other than ALLFILE, MOVIEFILE and MUSICFILE counts as expandable.
            if (curVM != CURRENTVIEWMODE.ALLFILE && curVM != CURRENTVIEWMODE.MOVIEFILE && curVM != CURRENTVIEWMODE.MUSICFILE)
                return true;

            return false;
        }

        #endregion

        #region get newlistview

        /// <summary>
        /// Maps currentViewMode to its list the way GetCurrentListView does, but for the three file
        /// views it also resets the margin to the off-screen file margin before returning; an
        /// unmatched mode gives null.
        /// </summary>
        public ListView GetNewListView()
        {
            CURRENTVIEWMODE curNewView = (this.DataContext as ContentSelectorViewModel).currentViewMode;
            switch (curNewView)
            {
                case CURRENTVIEWMODE.MOVIEFOLDER:
                    return lvContents_Moviefolder;

                case CURRENTVIEWMODE.MOVIEFILE:
                    lvContents_Moviefile.Margin = _tkFileviewbottomMargin;
                    return lvContents_Moviefile;

                case CURRENTVIEWMODE.PHOTOFOLDER:
                    return lvContents_PhotoFolder;

                case CURRENTVIEWMODE.PHOTODATE:
                    return lvContents_Photodate;

                case CURRENTVIEWMODE.MUSICFOLDER:
                    return lvContents_Musicfolder;

                case CURRENTVIEWMODE.MUSICFILE:
                    lvContents_Musicfile.Margin = _tkFileviewbottomMargin;
                    return lvContents_Musicfile;

                case CURRENTVIEWMODE.MUSICALBUM:
                    return lvContents_album;

                case CURRENTVIEWMODE.ALLFOLDER:
                    return lvContents_Allfolder;

                case CURRENTVIEWMODE.ALLFILE:
                    lvContents_Allfile.Margin = _tkFileviewbottomMargin;
                    return lvContents_Allfile;
            }

            return null;
        }

        public ListView GetOldListView()
        {
            // Maps the view model's oldViewMode to the list shown before the switch, which the
            // view-switch animations slide out; an unmatched mode gives null.
            CURRENTVIEWMODE curOldView = (this.DataContext as ContentSelectorViewModel).oldViewMode;
            switch (curOldView)
            {
                case CURRENTVIEWMODE.MOVIEFOLDER:
                    return lvContents_Moviefolder;

                case CURRENTVIEWMODE.MOVIEFILE:
                    return lvContents_Moviefile;

                case CURRENTVIEWMODE.PHOTOFOLDER:
                    return lvContents_PhotoFolder;

                case CURRENTVIEWMODE.PHOTODATE:
                    return lvContents_Photodate;

                case CURRENTVIEWMODE.MUSICFOLDER:
                    return lvContents_Musicfolder;

                case CURRENTVIEWMODE.MUSICFILE:
                    return lvContents_Musicfile;

                case CURRENTVIEWMODE.MUSICALBUM:
                    return lvContents_album;

                case CURRENTVIEWMODE.ALLFOLDER:
                    return lvContents_Allfolder;

                case CURRENTVIEWMODE.ALLFILE:
                    return lvContents_Allfile;
            }

            return null;
        }

        public ListView GetCurrentListView()
        {
            CURRENTVIEWMODE curNewView;
            try
            {
                // Reading the mode throws when DataContext is not a ContentSelectorViewModel,
                // because the as-cast yields null; that case falls back to the movie folder list.
                // An unmatched mode returns null.
                curNewView = (this.DataContext as ContentSelectorViewModel).currentViewMode;
            }
            catch (Exception)
            {

                return lvContents_Moviefolder;
            }
            switch (curNewView)
            {
                case CURRENTVIEWMODE.MOVIEFOLDER:
                    return lvContents_Moviefolder;

                case CURRENTVIEWMODE.MOVIEFILE:
                    return lvContents_Moviefile;

                case CURRENTVIEWMODE.PHOTOFOLDER:
                    return lvContents_PhotoFolder;

                case CURRENTVIEWMODE.PHOTODATE:
                    return lvContents_Photodate;

                case CURRENTVIEWMODE.MUSICFOLDER:
                    return lvContents_Musicfolder;

                case CURRENTVIEWMODE.MUSICFILE:
                    return lvContents_Musicfile;

                case CURRENTVIEWMODE.MUSICALBUM:
                    return lvContents_album;

                case CURRENTVIEWMODE.ALLFOLDER:
                    return lvContents_Allfolder;

                case CURRENTVIEWMODE.ALLFILE:
                    return lvContents_Allfile;
            }

            return null;
        }

        #endregion

        #region Header sorting

        /// <summary>
        /// 정렬할 컬럼의 Header 값을 얻어오고, ListView에 정렬 방법을 설정함
        /// </summary>
        /// <param name="sortColHeader">header text of the column to sort by</param>
        private ListSortDirection SortByHeader(string sortColHeader, ListCollectionView view)
        {
            // buch precessing for duration column
            if (sortColHeader == "Time")
            {
                // The Time column toggles between the custom duration comparers, both reading
                // LibraryContainerViewModel.Duration: only an ascending comparer already in place
                // turns into descending, and anything else, including no custom sort, becomes
                // ascending.
                if (view.CustomSort != null && view.CustomSort is CustomDurationAscendingComparer)
                {
                    CustomDurationDescendingComparer durationDesc = new CustomDurationDescendingComparer();
                    durationDesc.SetFunc(n => { return (n as LibraryContainerViewModel).Duration; });
                    view.CustomSort = durationDesc;

                    return ListSortDirection.Descending;
                }
                else
                {
                    CustomDurationAscendingComparer durationAsc = new CustomDurationAscendingComparer();
                    durationAsc.SetFunc(n => { return (n as LibraryContainerViewModel).Duration; });
                    view.CustomSort = durationAsc;

                    return ListSortDirection.Ascending;
                }
            }

            // Other columns toggle only when the first SortDescription is on this same column and
            // ascending; every other case resets to a single ascending sort. Example: clicking
            // Title three times gives ascending, descending, ascending.
            if (view.SortDescriptions.Count > 0)
            {
                SortDescription sortDesc = (view.SortDescriptions[0]);

                if (sortDesc.PropertyName == sortColHeader)
                {
                    if (view.SortDescriptions[0].Direction == ListSortDirection.Ascending)
                    {
                        view.SortDescriptions.Clear();
                        view.SortDescriptions.Add(new SortDescription(sortColHeader, System.ComponentModel.ListSortDirection.Descending));

                        return ListSortDirection.Descending;
                    }
                }
            }

            view.SortDescriptions.Clear();
            view.SortDescriptions.Add(new SortDescription(sortColHeader, System.ComponentModel.ListSortDirection.Ascending));

            return ListSortDirection.Ascending;
        }

        /// <summary>
        /// Header에 정렬 방향 표시
        /// </summary>
        private void MarkSortOrder(string sortColHeader, ListView listView, ListSortDirection direction)
        {
            string sortMark;

            if (direction == ListSortDirection.Ascending)
                sortMark = "▲";
            else
                sortMark = "▼";

            // Headers are expected to hold a StackPanel with the label TextBlock first and the
            // mark TextBlock second. The matching column shows ▲ or ▼, every other column's mark
            // is hidden, and columns whose header is not a GridViewColumnHeader are left alone.
            foreach (GridViewColumn col in (listView.View as GridView).Columns)
            {
                if (col.Header is GridViewColumnHeader)
                {
                    if (((((col.Header as GridViewColumnHeader).Content as StackPanel).Children[0]) as TextBlock).Text == sortColHeader)
                    {
                        ((((col.Header as GridViewColumnHeader).Content as StackPanel).Children[1]) as TextBlock).Text = sortMark;
                        ((((col.Header as GridViewColumnHeader).Content as StackPanel).Children[1]) as TextBlock).Visibility = Visibility.Visible;
                    }
                    else
                    {
                        ((((col.Header as GridViewColumnHeader).Content as StackPanel).Children[1]) as TextBlock).Visibility = Visibility.Hidden;
                    }
                }
            }
        }

        private void lvContents_AllfileHeader_Click(object sender, RoutedEventArgs e)
        {
            // The label text of the clicked header names the sort property; AllFileCollection is
            // sorted in the view model and the mark is drawn on lvContents_Allfile. The music and
            // movie handlers below do the same with their own collection and list.
            string sortColHeader = ((((e.Source as GridViewColumnHeader).Content as StackPanel).Children[0]) as TextBlock).Text;
            var file = (this.DataContext as ContentSelectorViewModel).AllFileCollection;
            // With no collection yet there is nothing to sort, and no mark is drawn.
            if (file == null) return;
            ListSortDirection sortOrder = SortByHeader(sortColHeader, file);
            MarkSortOrder(sortColHeader, lvContents_Allfile, sortOrder);
        }

        private void lvContents_MusicfileHeader_Click(object sender, RoutedEventArgs e)
        {
            string sortColHeader = ((((e.Source as GridViewColumnHeader).Content as StackPanel).Children[0]) as TextBlock).Text;
            var file = (this.DataContext as ContentSelectorViewModel).MusicFileCollection;
            if (file == null) return;
            ListSortDirection sortOrder = SortByHeader(sortColHeader, file);
            MarkSortOrder(sortColHeader, lvContents_Musicfile, sortOrder);
        }

        private void lvContents_MoviefileHeader_Click(object sender, RoutedEventArgs e)
        {
            string sortColHeader = ((((e.Source as GridViewColumnHeader).Content as StackPanel).Children[0]) as TextBlock).Text;
            var file = (this.DataContext as ContentSelectorViewModel).MovieFileCollection;
            if (file == null) return;
            ListSortDirection sortOrder = SortByHeader(sortColHeader, file);
            MarkSortOrder(sortColHeader, lvContents_Moviefile, sortOrder);
        }
        #endregion

        #region double click add to playlist

        /// <summary>
        /// Registered in the constructor on the photo date, photo folder, all-file, movie-file and
        /// music-file lists only.
        /// </summary>
        private void HandleDoubleClick(object sender, RoutedEventArgs e)
        {
            // A double-clicked TextBlock of a UC_FlowTextBlock reaches the item through that
            // control's DataContext; other TextBlocks (column and group headers, button captions)
            // are left alone. An Image is taken to carry the item directly.
            if (e.OriginalSource is TextBlock && (e.OriginalSource as TextBlock).DataContext is UC_FlowTextBlock)
                (((e.OriginalSource as TextBlock).DataContext as UC_FlowTextBlock).DataContext as LibraryContainerViewModel).QuickAddToPlayList.Execute(null);
            else if (e.OriginalSource is Image)
                (((e.OriginalSource as Image).DataContext) as LibraryContainerViewModel).QuickAddToPlayList.Execute(null);
        }
        #endregion

        
       
      
    }
}
