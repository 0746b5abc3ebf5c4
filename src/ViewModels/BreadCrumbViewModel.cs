namespace MediaController.ViewModels
{
    /// <summary>
    /// One step of the library breadcrumb: the name shown for it.
    /// </summary>
    public class BreadCrumbViewModel : ViewModelBase
    {
        public string Name { get; set; }
    }
}
