/*
 * Runs the program's jobs end to end through its own classes. The constructor runs before each
 * test and points the settings at tubetilla.exe's config file, then puts the stubs folder at the
 * front of PATH. Each test sets Config values, builds a MainForm, clicks its buttons and pumps
 * messages with WaitForRow until the task row reads Done or Failed. Download tests run a Python
 * script from stubs/ on a free loopback port and make it the default proxy for every WebRequest.
 * That proxy setting is process-wide and stays after the test ends. The helpers give each test its
 * own temp folder and run command-line tools, asserting that they exit with code zero.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace tubetilla.Tests
{
    /// <summary>
    /// The program's jobs through its own classes. Settings go to the config file of the
    /// tubetilla.exe beside the tests; ffmpeg.exe and YouTube are the stand-ins in stubs/.
    /// </summary>
    public class TubetillaTests
    {
        /// <summary>
        /// The settings file is this path plus ".config", which the folder test reads back.
        /// </summary>
        private static String m_exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tubetilla.exe");
        private static String m_stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs"));

        public TubetillaTests()
        {
            // Reflection sets AppConfig's private static appPath, passing a null target because
            // the field is static, so Config reads and writes beside this exe.
            typeof(AppConfig).GetField("appPath", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, m_exe);
            // Tools started by name, such as ffmpeg, are looked up in the stubs folder before the
            // rest of PATH.
            Environment.SetEnvironmentVariable("PATH", m_stubs + ":" + Environment.GetEnvironmentVariable("PATH"));
        }

        [Fact]
        public void StartShowsTheMainWindowUnregisteredAndStoresTheVideoFolder()
        {
            // Clearing the folder first lets the test check that showing the form fills it with
            // the user's My Videos folder.
            Config.videoDirectory = "";
            using (MainForm form = new MainForm())
            {
                form.Show();
                Application.DoEvents();
                Assert.True(form.Visible);
                Assert.Equal("tubetilla (unregistered)", form.Text);
                Assert.Equal(Environment.GetFolderPath(Environment.SpecialFolder.MyVideos), Config.videoDirectory);
            }
        }

        [Fact]
        public void RegisterRefusesAWrongCodeAndStoresNothing()
        {
            // A rejected code must return false, leave name and code empty, and keep Check false.
            Assert.False(Registration.Register("Jane Doe", "0123456789abcde"));
            Assert.Equal("", Config.name);
            Assert.Equal("", Config.code);
            Assert.False(Registration.Check());
        }

        [Fact]
        public void OutputFolderIsSavedShownAgainAndHoldsTheFormatFolders()
        {
            String folder = NewFolder();
            Config.videoDirectory = folder;
            // Setting the folder must write it to the config file at once and create the format
            // subfolders.
            Assert.Contains(folder, File.ReadAllText(m_exe + ".config"));
            Assert.Equal(folder + "\\Mp3", FormatType.mp3.folder);
            Assert.True(Directory.Exists(Path.Combine(folder, "Mp3")));
            using (MainForm form = new MainForm())
            {
                Assert.Equal(folder, form.lblFolder.Text);
            }
        }

        [Fact]
        public void UrlRules()
        {
            Assert.True(Url.IsValidYouTubeLink("http://www.youtube.com/watch?v=abc"));
            Assert.False(Url.IsValidYouTubeLink("https://www.youtube.com/watch?v=abc"));
            Assert.False(Url.IsValidYouTubeLink("http://vimeo.com/1"));
            Assert.False(Url.IsValidYouTubeLink(""));
            // The /v/ form is rewritten to watch?v=, and anything after the first & is dropped.
            Assert.Equal("http://www.youtube.com/watch?v=g_XrKmXofh4", Url.SanitiseYouTubeLink("http://www.youtube.com/v/g_XrKmXofh4"));
            Assert.Equal("http://www.youtube.com/watch?v=-39wv_hWsuQ", Url.SanitiseYouTubeLink("http://www.youtube.com/watch?v=-39wv_hWsuQ&feature=related"));
            Assert.Null(Url.SanitiseYouTubeLink(null));
        }

        [Fact]
        public void DownloadAsFlvThenConvertToIpodMp4()
        {
            String folder = NewFolder();
            // Builds a 2-second 320x240 FLV with a sine tone, named clip1, next to a text file
            // holding the title the rows expect.
            Run("ffmpeg", "-loglevel error -f lavfi -i testsrc=duration=2:size=320x240:rate=25 -f lavfi -i sine=duration=2 -c:v flv -c:a libmp3lame -ar 44100 " + folder + "/clip1.flv");
            File.WriteAllText(Path.Combine(folder, "clip1.txt"), "Tom & Jerry: live");
            Config.videoDirectory = folder;
            // The conversion reports to this shared window, so it is created only once across
            // tests.
            if (Program.progressWindow == null)
            {
                Program.progressWindow = new popUpProgress();
            }
            using (Process server = StartYouTube(folder))
            using (MainForm form = new MainForm())
            {
                form.Show();
                // The link uses the /v/ form with an extra parameter, so it goes through
                // sanitising before the download.
                form.txtLink.Text = "http://www.youtube.com/v/clip1&feature=related";
                form.btnDownload.PerformClick();
                WaitForRow(form.dgTasks.Rows[0]);
                // The second click adds row 1 for the same video in iPod MP4. The check below
                // expects the MP4 to keep the 320x240 size of the source.
                form.cboFormat.SelectedItem = FormatType.ipodMp4;
                form.btnDownload.PerformClick();
                WaitForRow(form.dgTasks.Rows[1]);
                // The server process is killed by hand, because the using block only disposes the
                // Process object.
                server.Kill();

                // Cells run title, format, status, action. The saved file name below shows the ':'
                // of the title became '_'.
                Assert.Equal(new object[] { "Tom & Jerry: live", "YouTube FLV", "Done", "Free FLV Player" }, Values(form.dgTasks.Rows[0]));
                Assert.Equal(new object[] { "Tom & Jerry: live", "iPod MP4", "Done", "Play" }, Values(form.dgTasks.Rows[1]));
                Assert.Equal("flv", Run("ffprobe", "-v error -show_entries format=format_name -of csv=p=0 \"" + folder + "/Flv/Tom & Jerry_ live.flv\"").Trim());
                Assert.Equal("320x240", Run("ffprobe", "-v error -select_streams v -show_entries stream=width,height -of csv=p=0:s=x \"" + folder + "/IpodMp4/Tom & Jerry_ live.mp4\"").Trim());
            }
        }

        [Fact]
        public void GetVideoUrlFailsOnAnUnknownVideo()
        {
            using (Process server = StartYouTube(NewFolder()))
            {
                VideoTask videoTask = new VideoTask();
                videoTask.url = "http://www.youtube.com/watch?v=unknown";
                // The served folder is empty, so fetching the page must throw a WebException and
                // leave videoUrl unset.
                Assert.Throws<WebException>(() => new YouTubeDownloader(videoTask).GetVideoUrl());
                server.Kill();
                Assert.Null(videoTask.videoUrl);
            }
        }

        [Fact]
        public void PostReturnsTheAnswerAndThrowsWhenNobodyAnswers()
        {
            // Removes any proxy a download test left behind, so Post reaches the listener
            // directly.
            WebRequest.DefaultWebProxy = null;
            String url = "http://127.0.0.1:" + FreePort() + "/";
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            // The callback answers a single request with the posted body padded by spaces. After
            // Close, the second Post has no listener and must throw.
            listener.BeginGetContext(result =>
            {
                HttpListenerContext context = listener.EndGetContext(result);
                byte[] answer = Encoding.ASCII.GetBytes(" got " + new StreamReader(context.Request.InputStream).ReadToEnd() + " ");
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            }, null);
            Assert.Equal("got a=1&b=2\n", WebHelper.Post(url, "a=1&b=2"));
            listener.Close();
            Assert.Throws<WebException>(() => WebHelper.Post(url, "a=1"));
        }

        private static String NewFolder()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "tubetilla-" + Guid.NewGuid())).FullName;
        }

        private static object[] Values(DataGridViewRow row)
        {
            object[] values = new object[row.Cells.Count];
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = row.Cells[i].Value;
            }
            return values;
        }

        /// <summary>
        /// Pumps the window's messages until the row is done or failed, for two minutes at most.
        /// </summary>
        private static void WaitForRow(DataGridViewRow row)
        {
            DateTime deadline = DateTime.Now.AddMinutes(2);
            // Column 2 holds the status. If the deadline passes the loop just returns, and the
            // assertions that follow report the failure.
            while (!"Done".Equals(row.Cells[2].Value) && !"Failed".Equals(row.Cells[2].Value) && DateTime.Now < deadline)
            {
                Application.DoEvents();
                // The short sleep keeps the wait loop from spinning a core between message pumps.
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Starts the YouTube stand-in on a free loopback port and sends the program's requests
        /// through it as their proxy.
        /// </summary>
        private static Process StartYouTube(String folder)
        {
            int port = FreePort();
            Process server = Process.Start("python3", m_stubs + "/youtube.py " + folder + " " + port);
            // Tries to connect up to 100 times, 100 ms apart (about 10 seconds), until the script
            // accepts. If it never does, the method goes on anyway.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    new TcpClient("127.0.0.1", port).Close();
                    break;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);
            return server;
        }

        private static int FreePort()
        {
            // Port 0 lets the system choose a free port. It is released again before the caller
            // binds it.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static String Run(String fileName, String arguments)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(fileName, arguments);
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;
            using (Process process = Process.Start(startInfo))
            {
                // Standard output is read to the end before waiting, so a full pipe cannot block
                // the child process.
                String output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
                return output;
            }
        }
    }
}
