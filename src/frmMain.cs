/*
 * Builds the main window and runs each download on its own background thread. A link is cleaned
 * and checked, and a grid row and VideoTask are created; the worker then resolves the video,
 * streams the FLV to disk, converts it with ffmpeg when another format was chosen, and marks the
 * row done. Workers reach controls only through Invoke on the UI thread. Download progress shows
 * in the row, and conversion progress shows in the shared popUpProgress window. A failure marks
 * the row Failed and shows the error.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace tubetilla
{
    /// <summary>
    /// Delegate types that let worker threads pass typed calls to Invoke.
    /// </summary>
    internal delegate void ShowVideoTaskHandler(VideoTask videoTask);
    internal delegate void ShowErrorMessageHandler(String errorMessage);
    internal delegate void ProgressHandler(VideoTask videoTask, int percentage);
    internal delegate void ConvertProgressChangedDelegate(int percentage);
    internal delegate void ConfirmUpdateDelegate();

    /// <summary>
    /// The main window: a link, a format and a Download button over the grid of tasks, then the
    /// output folder and the registration.
    /// </summary>
    internal class MainForm : Form
    {
        internal TextBox txtLink = new TextBox();
        internal ComboBox cboFormat = new ComboBox();
        internal Button btnDownload = new Button();
        internal DataGridView dgTasks = new DataGridView();
        internal Label lblFolder = new Label();
        internal Button btnFolder = new Button();
        internal TextBox txtName = new TextBox();
        internal TextBox txtCode = new TextBox();
        internal Button btnRegister = new Button();

        public MainForm()
        {
            // An unset folder reads as empty; the user's Videos folder becomes the default and is
            // saved.
            if (Config.videoDirectory.Length == 0)
            {
                Config.videoDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);
            }

            txtLink.Width = 320;
            cboFormat.DropDownStyle = ComboBoxStyle.DropDownList;
            // The combo shows each FormatType through formatText, but its items stay the shared
            // instances, so SelectedItem can later be compared by reference.
            cboFormat.DisplayMember = "formatText";
            cboFormat.Items.AddRange(new object[] { FormatType.youtubeFlv, FormatType.mp3, FormatType.ipodMp4, FormatType.iphone,
                FormatType.wmv, FormatType.xvidAvi, FormatType.youtubeMp4, FormatType.wav, FormatType.ipodTouch,
                FormatType.mpeg, FormatType.mov, FormatType.divxAvi });
            cboFormat.SelectedIndex = 0;
            btnDownload.Text = "Download";
            btnDownload.Click += btnDownload_Click;

            dgTasks.Dock = DockStyle.Fill;
            dgTasks.AllowUserToAddRows = false;
            dgTasks.ReadOnly = true;
            dgTasks.RowHeadersVisible = false;
            dgTasks.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            dgTasks.Columns.Add("title", "Title");
            dgTasks.Columns.Add("format", "Format");
            dgTasks.Columns.Add("progress", "Progress");
            // Column index 3 is the Play link column that ShowVideoTask, DataGridFix and the click
            // handler use by number; the order of these Add calls fixes the indexes.
            dgTasks.Columns.Add(new DataGridViewLinkColumn());
            dgTasks.Columns[3].HeaderText = "Play";
            dgTasks.CellContentClick += dgTasks_CellContentClick;

            lblFolder.AutoSize = true;
            lblFolder.Text = Config.videoDirectory;
            btnFolder.Text = "Folder...";
            btnFolder.Click += btnFolder_Click;
            btnRegister.Text = "Register";
            btnRegister.Click += btnRegister_Click;

            FlowLayoutPanel top = new FlowLayoutPanel();
            top.Dock = DockStyle.Top;
            top.AutoSize = true;
            top.Controls.AddRange(new Control[] { txtLink, cboFormat, btnDownload });
            FlowLayoutPanel bottom = new FlowLayoutPanel();
            bottom.Dock = DockStyle.Bottom;
            bottom.AutoSize = true;
            bottom.Controls.AddRange(new Control[] { btnFolder, lblFolder, NewLabel("Name:"), txtName, NewLabel("Code:"), txtCode, btnRegister });
            // The folder label ends the first row, so the name, code and Register controls wrap
            // onto a second one.
            bottom.SetFlowBreak(lblFolder, true);
            Controls.AddRange(new Control[] { dgTasks, top, bottom });
            ClientSize = new System.Drawing.Size(600, 360);
            ShowRegistration();
        }

        private static Label NewLabel(String text)
        {
            Label label = new Label();
            label.Text = text;
            label.AutoSize = true;
            return label;
        }

        private void ShowRegistration()
        {
            Text = Registration.Check() ? "tubetilla" : "tubetilla (unregistered)";
        }

        private void btnRegister_Click(object sender, EventArgs e)
        {
            // A matching pair is saved; a failed attempt leaves any earlier saved pair in place.
            if (Registration.Register(txtName.Text, txtCode.Text))
            {
                MessageBox.Show(this, "Thank you for registering.", Text);
            }
            else
            {
                ShowErrorMessage("The name and the code do not match.");
            }
            ShowRegistration();
        }

        private void btnFolder_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog dialog = new FolderBrowserDialog();
            dialog.SelectedPath = Config.videoDirectory;
            if (dialog.ShowDialog(this) == DialogResult.OK)
            {
                Config.videoDirectory = dialog.SelectedPath;
                lblFolder.Text = Config.videoDirectory;
            }
        }

        private void btnDownload_Click(object sender, EventArgs e)
        {
            String link = Url.SanitiseYouTubeLink(txtLink.Text.Trim());
            if (!Url.IsValidYouTubeLink(link))
            {
                ShowErrorMessage("Please enter a YouTube link, such as http://www.youtube.com/watch?v=...");
                return;
            }

            VideoTask videoTask = new VideoTask();
            videoTask.url = link;
            videoTask.toFormat = (FormatType)cboFormat.SelectedItem;
            // Rows.Add returns the new row's index; the Title cell shows the link until the real
            // title arrives.
            videoTask.dgRow = dgTasks.Rows[dgTasks.Rows.Add(link, videoTask.toFormat.formatText, "")];
            // Tag links the row back to its task for the Play click handler.
            videoTask.dgRow.Tag = videoTask;
            Thread thread = new Thread(Work);
            // Background threads don't keep the process alive, so closing the window ends pending
            // downloads.
            thread.IsBackground = true;
            thread.Start(videoTask);
        }

        /// <summary>
        /// Runs on its own thread: finds the video, downloads the FLV, converts it unless FLV was
        /// asked for, and reaches the window only through Invoke.
        /// </summary>
        private void Work(object state)
        {
            VideoTask videoTask = (VideoTask)state;
            try
            {
                // The lines below read videoTask.title and videoUrl, so this call has to have
                // filled them.
                new YouTubeDownloader(videoTask).GetVideoUrl();
                // First update: the real title replaces the link, and outputFile is still null, so
                // the row isn't marked done yet.
                Invoke(new ShowVideoTaskHandler(ShowVideoTask), videoTask);

                // Characters that a Windows file name can't hold are replaced.
                String name = "\\" + Regex.Replace(videoTask.title, "[\\\\/:*?\"<>|]", "_");
                // The FLV is always written to the FLV folder first, even when another format was
                // chosen; conversion reads it from there, and nothing here deletes it.
                String flvFile = FormatType.youtubeFlv.folder + name + FormatType.youtubeFlv.fileExt;
                Download(videoTask, flvFile);
                String outputFile = flvFile;
                // Reference comparison works because toFormat comes from the combo's shared
                // instances.
                if (videoTask.toFormat != FormatType.youtubeFlv)
                {
                    outputFile = videoTask.toFormat.folder + name + videoTask.toFormat.fileExt;
                    Convert(flvFile, outputFile, videoTask.toFormat);
                }
                videoTask.outputFile = outputFile;
                Invoke(new ShowVideoTaskHandler(ShowVideoTask), videoTask);
            }
            catch (Exception ex)
            {
                // Failures in lookup, download or conversion all land here; -1 makes ShowProgress
                // write Failed, then the message is shown.
                Invoke(new ProgressHandler(ShowProgress), videoTask, -1);
                Invoke(new ShowErrorMessageHandler(ShowErrorMessage), ex.Message);
            }
        }

        private void Download(VideoTask videoTask, String flvFile)
        {
            WebClient cln = new WebClient();
            using (Stream input = cln.OpenRead(videoTask.videoUrl))
            using (FileStream output = File.Create(flvFile))
            {
                // A missing Content-Length gives 0, and the percentage then stays 0 for the whole
                // download.
                long length = Int64.Parse(cln.ResponseHeaders["Content-Length"] ?? "0");
                long done = 0;
                int shown = -1;
                byte[] buffer = new byte[65536];
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    output.Write(buffer, 0, read);
                    done += read;
                    // For example, 3,000,000 of 12,000,000 bytes gives 25; done * 100 is computed
                    // in long, so large files don't overflow.
                    int percentage = length > 0 ? (int)(done * 100 / length) : 0;
                    // Invoke runs only when the whole percentage changes, not once per 64 KB
                    // buffer.
                    if (percentage != shown)
                    {
                        shown = percentage;
                        Invoke(new ProgressHandler(ShowProgress), videoTask, percentage);
                    }
                }
            }
        }

        /// <summary>
        /// Runs ffmpeg.exe, from beside the exe or else from the path, and shows its percentage from
        /// the Duration: and time= lines that it writes.
        /// </summary>
        private void Convert(String flvFile, String outputFile, FormatType format)
        {
            String parameter = format.ffmpegParameter;
            if (format.screenWidth > 0)
            {
                // The height is width * 3 / 4 in integer math: 640 gives 640x480.
                parameter = String.Format(parameter, format.screenWidth, format.screenWidth * 3 / 4);
            }
            String ffmpeg = Path.Combine(Application.StartupPath, "ffmpeg.exe");
            Process process = new Process();
            process.StartInfo.FileName = File.Exists(ffmpeg) ? ffmpeg : "ffmpeg.exe";
            // -y overwrites an existing output; the paths are quoted so spaces in titles or
            // folders survive.
            process.StartInfo.Arguments = String.Format("-y -i \"{0}\" {1} \"{2}\"", flvFile, parameter, outputFile);
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.CreateNoWindow = true;
            // Only stderr is redirected, and it is read to the end before WaitForExit, so that
            // pipe is drained while ffmpeg runs.
            process.StartInfo.RedirectStandardError = true;
            process.Start();

            TimeSpan duration = TimeSpan.Zero;
            String line;
            while ((line = process.StandardError.ReadLine()) != null)
            {
                // Group 1 tells the two kinds of line apart; group 2 is a time such as
                // 00:03:20.50.
                Match match = Regex.Match(line, @"(Duration: |time=)(\d+:\d\d:\d\d\.\d+)");
                if (match.Success && match.Groups[1].Value == "Duration: ")
                {
                    duration = TimeSpan.Parse(match.Groups[2].Value);
                }
                else if (match.Success && duration > TimeSpan.Zero)
                {
                    // For example, time=00:01:00.00 against a 00:04:00.00 duration gives 25;
                    // progress is capped at 99 until exit, and time lines before any Duration are
                    // skipped.
                    int percentage = (int)(TimeSpan.Parse(match.Groups[2].Value).Ticks * 100 / duration.Ticks);
                    Invoke(new ConvertProgressChangedDelegate(Program.progressWindow.ConvertProgressChanged), Math.Min(percentage, 99));
                }
            }
            process.WaitForExit();
            // 100 is sent after exit even when ffmpeg fails, before the exit code is checked.
            Invoke(new ConvertProgressChangedDelegate(Program.progressWindow.ConvertProgressChanged), 100);
            // A nonzero exit becomes an exception, which Work turns into a Failed row and an error
            // box.
            if (process.ExitCode != 0)
            {
                throw new Exception("ffmpeg could not convert " + flvFile + " (exit code " + process.ExitCode + ").");
            }
        }

        /// <summary>
        /// Shows the title, and once the task is done, its play link.
        /// </summary>
        private void ShowVideoTask(VideoTask videoTask)
        {
            videoTask.dgRow.Cells[0].Value = videoTask.title;
            // outputFile is set only after the work succeeds, so this method serves both the title
            // update and the final one.
            if (videoTask.outputFile != null)
            {
                videoTask.dgRow.Cells[2].Value = "Done";
                videoTask.dgRow.Cells[3].Value = "Play";
                // Runs after Play is written, so YouTube formats overwrite it.
                DataGridFix.FixRow(videoTask);
            }
        }

        /// <summary>
        /// A percentage below zero marks the task as failed.
        /// </summary>
        private void ShowProgress(VideoTask videoTask, int percentage)
        {
            videoTask.dgRow.Cells[2].Value = percentage < 0 ? "Failed" : percentage + "%";
        }

        private void ShowErrorMessage(String errorMessage)
        {
            MessageBox.Show(this, errorMessage, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private void dgTasks_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            // Header clicks have row index -1; only the Play column is handled.
            if (e.RowIndex < 0 || e.ColumnIndex != 3)
            {
                return;
            }
            VideoTask videoTask = (VideoTask)dgTasks.Rows[e.RowIndex].Tag;
            // Nothing happens until the task has an output file; for YouTube formats the player
            // site opens instead, and otherwise the file path goes to LaunchBrowser, which passes
            // it to Process.Start.
            if (videoTask.outputFile != null && !DataGridFix.FixClick(videoTask))
            {
                Url.LaunchBrowser(videoTask.outputFile);
            }
        }
    }
}
