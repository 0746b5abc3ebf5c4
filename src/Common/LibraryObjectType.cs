/*
 * Each member owns one distinct bit, so types combine by bitwise OR; None, zero, sets no bit.
 */
using System;

namespace MediaController.Common
{
  [Flags]
  public enum LibraryObjectType
  {
    None = 0,
    AudioItem = 1,
    VideoItem = 1 << 1,
    ImageItem = 1 << 2,
    PlaylistItem = 1 << 3,
    Container = 1 << 4,
    MusicAlbumContainer = 1 << 5,
    PhotoAlbumContainer = 1 << 6,
    FolderContainer = 1 << 7,
    RootContainer = 1 << 8
  }
}
