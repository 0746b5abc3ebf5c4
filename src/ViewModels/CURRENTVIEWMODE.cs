/*
 * Nine view modes, numbered 0 through 8 in declaration order, since no values are set.
 */
namespace MediaController.ViewModels
{
    public enum CURRENTVIEWMODE
    {
        MOVIEFOLDER,
        MOVIEFILE,
        PHOTOFOLDER,
        PHOTODATE,
        MUSICFOLDER,
        MUSICFILE,
        MUSICALBUM,
        ALLFOLDER,
        ALLFILE
    }
}
