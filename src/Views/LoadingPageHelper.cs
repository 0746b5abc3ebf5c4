using System.Windows.Controls;

namespace MediaController.Views
{
    /// <summary>
    /// Shows a LoadingPage over the whole host panel from construction until Stop.
    /// </summary>
    public class LoadingPageHelper
    {
        private Panel host;
        private LoadingPage loadingPage;

        public LoadingPageHelper(Panel host)
        {
            this.host = host;
            loadingPage = new LoadingPage();
            // Spans every row and column of a Grid host, on top of the children already there.
            Grid.SetRowSpan(loadingPage, int.MaxValue);
            Grid.SetColumnSpan(loadingPage, int.MaxValue);
            host.Children.Add(loadingPage);
        }

        public void Stop()
        {
            host.Children.Remove(loadingPage);
        }
    }
}
