/*
 * Defines the record for one link being processed, the fixed set of output formats with their
 * folder, extension and ffmpeg arguments, and a grid adjustment for the two YouTube formats.
 * MainForm fills a VideoTask, gives it one of the shared FormatType instances from the combo box,
 * and later compares formats by reference against these static instances. DataGridFix replaces the
 * Play link of YouTube-format rows with the name of a separate player and opens that player's site
 * when the link is clicked.
 */
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;

namespace tubetilla
{
    /// <summary>
    /// One link that is downloaded and converted, with its row in the main window's grid.
    /// </summary>
    public class VideoTask
    {
        /// <summary>
        /// The link as cleaned by Url.SanitiseYouTubeLink.
        /// </summary>
        public String url;
        /// <summary>
        /// Shown in the grid and, with characters a file name can't hold replaced, used as the
        /// output file name.
        /// </summary>
        public String title;
        /// <summary>
        /// Direct media address that Download reads; it must be filled before Download runs.
        /// </summary>
        public String videoUrl;
        /// <summary>
        /// Set once the task is done.
        /// </summary>
        public String outputFile;
        public FormatType toFormat;
        /// <summary>
        /// Grid row showing this task; its Tag points back to the task, so a cell click can find
        /// it.
        /// </summary>
        public DataGridViewRow dgRow;
    }

    public enum VideoFormat { YoutubeFlv, Mp3, IpodMp4, Iphone, Wmv, XvidAvi, YoutubeMp4, Wav, IpodTouch, Mpeg, Mov, DivxAvi }

    public class FormatType
    {
        /// <summary>
        /// No ffmpeg arguments: the downloaded FLV is kept as it is and never converted.
        /// </summary>
        public static FormatType youtubeFlv = new FormatType(VideoFormat.YoutubeFlv, "YouTube FLV", "\\Flv", ".flv");
        public static FormatType mp3 = new FormatType(VideoFormat.Mp3, "MP3", "\\Mp3", ".mp3", "-vn -ar 44100 -ac 2 -ab 192 -f mp3");
        /// <summary>
        /// {0}x{1} are filled with the width and three quarters of it, so 320 gives 320x240; only
        /// formats with a nonzero width are formatted that way.
        /// </summary>
        public static FormatType ipodMp4 = new FormatType(VideoFormat.IpodMp4, "iPod MP4", "\\IpodMp4", ".mp4",
            "-f mp4 -b 1800 -maxrate 2500 -vcodec libxvid -qmin 3 -qmax 5 -s {0}x{1} -acodec libfaac -ab 128", 320);
        public static FormatType iphone = new FormatType(VideoFormat.Iphone, "iPhone", "\\Iphone", ".mp4",
            "-f mp4 -s {0}x{1} -vb 1000 -vcodec mpeg4 -qmin 3 -qmax 5 -acodec libfaac -ab 128", 640);
        public static FormatType wmv = new FormatType(VideoFormat.Wmv, "WMV", "\\Wmv", ".wmv", "-acodec wmav2 -vcodec wmv2 -sameq -ar 44100 -ab 64k -ac 2");
        public static FormatType xvidAvi = new FormatType(VideoFormat.XvidAvi, "Xvid AVI", "\\XvidAvi", ".avi", "-vcodec libxvid -aspect 16:9 -sameq -ar 44100 -ab 64k -ac 2");
        public static FormatType youtubeMp4 = new FormatType(VideoFormat.YoutubeMp4, "YouTube MP4", "\\YoutubeMp4", ".mp4", "-sameq -ar 44100 -ab 64k -ac 2");
        public static FormatType wav = new FormatType(VideoFormat.Wav, "WAV", "\\Wav", ".wav", "-vn -ar 44100 -ac 2 -ab 192 -f wav");
        public static FormatType ipodTouch = new FormatType(VideoFormat.IpodTouch, "iPod Touch", "\\IpodTouch", ".mp4",
            "-f mp4 -s {0}x{1} -vb 1000 -vcodec mpeg4 -qmin 3 -qmax 5 -acodec libfaac -ab 128", 640);
        public static FormatType mpeg = new FormatType(VideoFormat.Mpeg, "MPEG", "\\Mpeg", ".mpeg", "-y -vb 1500k -ar 22050 -ac 2");
        public static FormatType mov = new FormatType(VideoFormat.Mov, "MOV", "\\Mov", ".mov", "-sameq -ar 44100 -ab 64k -ac 2");
        public static FormatType divxAvi = new FormatType(VideoFormat.DivxAvi, "Divx AVI", "\\DivxAvi", ".avi", "-vcodec mpeg4 -sameq -ar 44100 -ab 64k -ac 2");


        private VideoFormat m_videoFormat;
        private String m_formatText;
        private String m_folder;
        private String m_fileExt;
        private String m_ffmpegParameter;
        private int m_screenWidth;

        /// <summary>
        /// The shorter constructors default the arguments to empty and the width to 0, meaning no
        /// size placeholders.
        /// </summary>
        public FormatType(VideoFormat videoFormat, String formatText, String folder, String fileExt) : this(videoFormat, formatText, folder, fileExt, "", 0) { }
        public FormatType(VideoFormat videoFormat, String formatText, String folder, String fileExt, String ffmpegParameter) : this(videoFormat, formatText, folder, fileExt, ffmpegParameter, 0) { }
        public FormatType(VideoFormat videoFormat, String formatText, String folder, String fileExt, String ffmpegParameter, int screenWidth)
        {
            m_videoFormat = videoFormat;
            m_formatText = formatText;
            m_folder = folder;
            m_fileExt = fileExt;
            m_ffmpegParameter = ffmpegParameter;
            m_screenWidth = screenWidth;
        }

        public VideoFormat videoFormat { get { return m_videoFormat; } }
        public String formatText { get { return m_formatText; } }
        /// <summary>
        /// Joins the configured directory with the subfolder, so C:\Videos and \Mp3 give
        /// C:\Videos\Mp3, and creates the folder if it is missing, so each read touches the disk.
        /// </summary>
        public String folder
        {
            get
            {
                String folder = Config.videoDirectory + m_folder;
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }
                return folder;
            }
        }
        public String fileExt { get { return m_fileExt; } }
        public String ffmpegParameter { get { return m_ffmpegParameter; } }
        public int screenWidth { get { return m_screenWidth; } }

    }

    // Use this to fix the FORMATS in the data grid
    class DataGridFix
    {
        public static void FixRow(VideoTask videoTask)
        {
            // Column 3 is the Play link column; for YouTube formats its text is replaced with the
            // player's name.
            if (NeedFix(videoTask.toFormat.videoFormat))
            {
                videoTask.dgRow.Cells[3].Value = "Free FLV Player";
            }
        }

        public static bool FixClick(VideoTask videoTask)
        {
            // Returns true when it opened the player's site in place of the file, so the caller
            // skips playing the output.
            if (NeedFix(videoTask.toFormat.videoFormat))
            {
                System.Diagnostics.Process.Start("http://www.free-flv-player.net");
                return true;
            }
            return false;
        }

        private static bool NeedFix(VideoFormat format)
        {
            if (format == VideoFormat.YoutubeFlv || format == VideoFormat.YoutubeMp4)
            {
                return true;
            }
            return false;
        }
    }
}
