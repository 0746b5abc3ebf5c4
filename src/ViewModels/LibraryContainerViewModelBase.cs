/*
 * Defines the abstract base for view models of library containers, built on ViewModelBase.
 * Concrete subclasses must supply Refresh. The class also declares the shape of a library entry:
 * its source LibraryContainer, descriptive text fields, media-kind flags, child view models,
 * display visibilities and an icon.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

using MediaController.Utils;
using MediaController.MediaRenderer;
using MediaController.Properties;
using MediaController.Common;

namespace MediaController.ViewModels
{
    /// <summary>
    /// The type cannot be instantiated itself; only subclasses that implement Refresh can be
    /// created.
    /// </summary>
    public abstract class LibraryContainerViewModelBase : ViewModelBase
    {
        #region Fields

        #endregion // Fields
        /// <summary>
        /// No default body is given, so each concrete subclass decides how to reload its data.
        /// </summary>
        public abstract void                                        Refresh();


        #region Properties

        /// <summary>
        /// These auto-properties carry no access modifier, so they are private to this base class;
        /// subclasses and bindings cannot reach them through this type.
        /// </summary>
        LibraryContainer                            ItemData                                { get; set; }
        string                                      Name                                    { get; set; }
        string                                      Album                                   { get; set; }
        string                                      Artist                                  { get; set; }
        string                                      Genre                                   { get; set; }
        /// <summary>
        /// Duration is a TimeSpan, while Size and Date just below are kept as plain strings rather
        /// than numbers or dates.
        /// </summary>
        TimeSpan                                    Duration                                { get; set; }
        string                                      Size                                    { get; set; }
        string                                      Date                                    { get; set; }
        /// <summary>
        /// The Is flags are independent booleans; nothing in this class keeps them mutually
        /// exclusive.
        /// </summary>
        bool                                        IsContainer                             { get; set; }
        bool                                        IsMusicAlbum                            { get; set; }
        bool                                        IsPhotoAlbum                            { get; set; }
        bool                                        IsMusicPlayList                         { get; set; }
        bool                                        IsMusicTrack                            { get; set; }
        bool                                        IsPictureTrack                          { get; set; }
        bool                                        IsVideoTrack                            { get; set; }
        bool                                        IsVideoFolder                           { get; set; }
        bool                                        IsMusicFolder                           { get; set; }
        bool                                        IsPhotoFolder                           { get; set; }
        bool                                        IsFolder                                { get; set; }
        bool                                        IsAvailable                             { get; set; }
        ICommand                                    QuickAddToPlayList                      { get; set; }
        /// <summary>
        /// Children holds LibraryContainerViewModel instances, so an entry can nest child view
        /// models as a tree.
        /// </summary>
        ObservableCollection<LibraryContainerViewModel>                         Children                                { get; set; }
        /// <summary>
        /// Despite the Is prefix, these two are Visibility values, not booleans.
        /// </summary>
        Visibility                                  IsContainerItem                         { get; set; }
        Visibility                                  IsMediaItem                             { get; set; }
        BitmapImage                                 Icon                                    { get; set; }
        #endregion
    }
}
