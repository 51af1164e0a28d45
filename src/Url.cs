using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace tubetilla
{
    class Url
    {
        internal static bool IsValidYouTubeLink(string url)
        {
            if (url != null && url.Length > 0 && url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) && url.Contains("youtube."))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// A null or empty url does nothing.
        /// </summary>
        internal static void LaunchBrowser(string url)
        {
            if (url != null && url.Length > 0)
            {
                // Try and launch a browser with the url
                try
                {
                    Process.Start(url);
                }
                catch (Exception ex)
                {
                    // Some people's browsers are broken. Copy the link to the clipboard so he can at least paste the link into his browser
                    try
                    {
                        // A clipboard failure is swallowed so the warning below is still shown.
                        Clipboard.SetText(url);
                    }
                    catch (Exception)
                    {
                    }
                    MessageBox.Show(
                        "There was an error while trying to launch your browser to view the " +
                            "following link. The link has been copied to your clipboard so you can " +
                            "manually paste it into your browser.\r\n\r\n " +
                            "   URL: " + url + "\r\n " +
                            "   Error: " + ex.Message,
                        "Launch URL",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
                }
            }
        }

        internal static string SanitiseYouTubeLink(string url)
        {
            // Null passes through unchanged.
            if (url == null) return null;

            // Check for the new style link
            // http://www.youtube.com/v/g_XrKmXofh4
            if (url.Contains("/v/")) url = url.Replace("/v/", "/watch?v=");
            // Only these two casings of the path segment are rewritten.
            if (url.Contains("/V/")) url = url.Replace("/V/", "/watch?v=");

            // Check for some other extra flags at the end. E.g.:
            // http://www.youtube.com/watch?v=-39wv_hWsuQ&feature=related
            int index = url.IndexOf('&');
            // Everything from the first '&' on is dropped. For example,
            // "...watch?v=-39wv_hWsuQ&feature=related" becomes "...watch?v=-39wv_hWsuQ". An '&' at
            // position 4 or earlier leaves the url as it is.
            if (index > 4)
            {
                return url.Substring(0, index);
            }
            return url;
        }
    }
}
