using System;
using System.Text.RegularExpressions;

namespace tubetilla
{
    /// <summary>
    /// Finds the title and the FLV address of a YouTube watch page.
    /// </summary>
    internal class YouTubeDownloader : IDownloader
    {
        private VideoTask m_videoTask;

        public YouTubeDownloader(VideoTask videoTask)
        {
            m_videoTask = videoTask;
        }

        /// <summary>
        /// Fills the task's title and video address from the page at its url, and returns it.
        /// </summary>
        public VideoTask GetVideoUrl()
        {
            String html = WebHelper.FetchHTML(m_videoTask.url);
            Match videoId = Regex.Match(html, "\"video_id\": \"([^\"]+)\"");
            Match t = Regex.Match(html, "\"t\": \"([^\"]+)\"");
            if (!videoId.Success || !t.Success)
            {
                throw new Exception("No video was found at " + m_videoTask.url);
            }

            String title = WebHelper.HtmlDecode(WebHelper.FetchTitleFromHTML(html));
            if (title.StartsWith("YouTube - "))
            {
                title = title.Substring("YouTube - ".Length);
            }
            m_videoTask.title = title;
            m_videoTask.videoUrl = "http://" + new Uri(m_videoTask.url).Host + "/get_video?video_id=" + videoId.Groups[1].Value + "&t=" + t.Groups[1].Value;
            return m_videoTask;
        }
    }
}
