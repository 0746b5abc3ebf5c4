/*
 * For local renderers only, handles double-clicks on the preview. A double-click switches the main
 * window to full mode and cancels any drag in the device selector.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MediaController.Common;
using MediaController.ViewModels;


namespace MediaController.Views.DeviceControl
{
	/// <summary>
	/// ContentPreviewer.xaml에 대한 상호 작용 논리
	/// </summary>
	public partial class ContentPreviewer : UserControl
	{
	    private bool _bEventAttached;
	    private DateTime _lastClick;
        private bool _doubleclickHandled = false;

		public ContentPreviewer()
		{
			this.InitializeComponent();

            this.DataContextChanged += new DependencyPropertyChangedEventHandler(ContentPreviewer_DataContextChanged);
		}

        void ContentPreviewer_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The handler is attached at most once. A later change of DataContext does not detach
            // it.
            if (_bEventAttached == false && this.DataContext is RendererViewModel)
            {
                if ((DataContext as RendererViewModel).RenderType == RENDERERTYPE.LOCAL)
                {
 					// 전체화면 처리를 위한 이벤트
                    this.MouseLeftButtonDown += new MouseButtonEventHandler(ContentPreviewer_MouseLeftButtonDown);
                    _bEventAttached = true;
                }
            }
        }

        void ContentPreviewer_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A click within 0.30 seconds of the previous one counts as a double-click. The first
            // click compares against the default DateTime, so it never does.
            if (Math.Abs(_lastClick.Subtract(DateTime.Now).TotalSeconds) < 0.30)
            {
                // The flag stops a third quick click from triggering again. With clicks at 0, 0.2,
                // 0.4 and 0.6 seconds, full mode is triggered at 0.2 and again at 0.6.
                if (_doubleclickHandled)
                {
                    _doubleclickHandled = false;
                }
                else
                {
                    (Application.Current.MainWindow as PeakMain).ConvertFullMode();
                    _doubleclickHandled = true;
                    // no drag 처리
                    (Application.Current.MainWindow as PeakMain).uc_DeviceSelector.CancelDrag();
                }
            }
            else
                _doubleclickHandled = false;
            _lastClick = DateTime.Now;
        }
	}
}
