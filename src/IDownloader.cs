/*
 * Declares one method, taking no arguments, that returns a VideoTask.
 */
namespace tubetilla
{
    internal interface IDownloader
    {
        VideoTask GetVideoUrl();
    }
}
