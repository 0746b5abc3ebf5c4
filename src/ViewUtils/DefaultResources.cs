/*
 * Supplies placeholder images for album art, music, video, photo and empty items, each loaded from
 * the application's packaged resources through a WPF pack URI. Each image has its own static field
 * and is built on the first read of its property. After that, the same BitmapImage is returned to
 * every later caller, so all views showing a given placeholder share one object.
 */
using System;
using System.Windows.Media.Imaging;

namespace MediaController.ViewUtils
{
    /// <summary>
    /// Class for information of Default Resources
    /// </summary>
    class DefaultResources
    {
        // StaticResources
        private static BitmapImage _noArtImg;

        /// <summary>
        /// The album placeholder; the null check means the resource is decoded at most once per
        /// field, and later reads return the cached instance.
        /// </summary>
        public static BitmapImage NoArtImg
        {
            get{
                if(_noArtImg == null)
                {
                    _noArtImg = new BitmapImage(new Uri("pack://application:,,,/Resources/defaultAlbum.png"));
                }
                return _noArtImg;
            }
        }

        private static BitmapImage _DefaultMusicImage;
        public static BitmapImage DefaultMusicImage
        {
            get
            {
                if (_DefaultMusicImage == null)
                {
                    _DefaultMusicImage = new BitmapImage(new Uri("pack://application:,,,/Resources/default_music.png"));
                }
                return _DefaultMusicImage;
            }
        }

        private static BitmapImage _DefaultVideoImage;
        public static BitmapImage DefaultVideoImage
        {
            get
            {
                if (_DefaultVideoImage == null)
                {
                    _DefaultVideoImage = new BitmapImage(new Uri("pack://application:,,,/Resources/default_video.png"));
                }
                return _DefaultVideoImage;
            }
        }

        private static BitmapImage _DefaultPhotoImage;
        public static BitmapImage DefaultPhotoImage
        {
            get
            {
                if (_DefaultPhotoImage == null)
                {
                    _DefaultPhotoImage = new BitmapImage(new Uri("pack://application:,,,/Resources/default_photo.png"));
                }
                return _DefaultPhotoImage;
            }
        }

        private static BitmapImage _DefaultEmptyImage;
        /// <summary>
        /// Follows the same lazy pattern as the properties above: the field stays null until the
        /// first get.
        /// </summary>
        public static BitmapImage DefaultEmptyImage
        {
            get
            {
                if (_DefaultEmptyImage == null)
                {
                    _DefaultEmptyImage = new BitmapImage(new Uri("pack://application:,,,/Resources/default_empty.png"));
                }
                return _DefaultEmptyImage;
            }
        }
    }
}
