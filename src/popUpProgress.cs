using System;
using System.Windows.Forms;

namespace tubetilla
{
    /// <summary>
    /// A small window that shows the percentage of the conversion under way.
    /// </summary>
    class popUpProgress : Form
    {
        private ProgressBar m_progressBar = new ProgressBar();

        public popUpProgress()
        {
            Text = "Converting";
            ControlBox = false;
            ShowInTaskbar = false;
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ClientSize = new System.Drawing.Size(300, 30);
            m_progressBar.Dock = DockStyle.Fill;
            Controls.Add(m_progressBar);
        }

        /// <summary>
        /// Shows the window while the percentage is under 100, and hides it at 100.
        /// </summary>
        public void ConvertProgressChanged(int percentage)
        {
            m_progressBar.Value = Math.Min(100, percentage);
            Text = "Converting " + m_progressBar.Value + "%";
            Visible = percentage < 100;
        }
    }
}
