/*
 * Static helpers for plain HTTP work: fetching a page as UTF-8, pulling out its title, HTML
 * encoding that also turns non-ASCII characters into numeric entities, removing whitespace around
 * tags, and posting form data.
 */
using System;
using System.Text;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;
using System.IO;

namespace tubetilla
{
    public class WebHelper
    {

        public static String FetchHTML(String sUrl)
        {
            WebClient cln = new WebClient();

            // The bytes are decoded as UTF-8 whatever charset the server declares.
            return (new UTF8Encoding()).GetString(cln.DownloadData(sUrl));
        }

        public static string FetchTitleFromHTML(string sHtml)
        {
            // The lookarounds keep only the text between the tags; the greedy [\s\S]* runs to the
            // last </title>, and no title gives an empty string.
            string pattern = @"(?<=<title.*>)([\s\S]*)(?=</title>)";
            Regex oRegex = new Regex(pattern, RegexOptions.IgnoreCase);
            return oRegex.Match(sHtml).Value.Trim();
        }
        public static Match FetchTitleFromHTMLMatch(string sHtml)
        {
            string pattern = @"(?<=<title.*>)([\s\S]*)(?=</title>)";
            Regex oRegex = new Regex(pattern, RegexOptions.IgnoreCase);
            return oRegex.Match(sHtml);
        }

        public static string HtmlEncode(string text)
        {
            // After standard encoding, every character above 127 becomes a numeric entity. For
            // example, 'é' (233) becomes "&#233;".
            char[] chars = HttpUtility.HtmlEncode(text).ToCharArray();
            // The capacity allows ten percent growth; the builder grows further if needed.
            StringBuilder result = new StringBuilder(text.Length + (int)(text.Length * 0.1));

            foreach (char c in chars)
            {
                int value = Convert.ToInt32(c);
                if (value > 127)
                    result.AppendFormat("&#{0};", value);
                else
                    result.Append(c);
            }

            return result.ToString();

        }

        public static string HtmlDecode(string text)
        {
            return HttpUtility.HtmlDecode(text);
        }

        public static string HtmlTrimming(string text)
        {
            // Whitespace on both sides of each tag is removed, so "<b> x </b>" becomes "<b>x</b>".
            return Regex.Replace(text, @"\s*(<[^>]+>)\s*", "$1",
                                    RegexOptions.Singleline);
        }

        public static string Post(string url, string data)
        {
            string retMessage = string.Empty;
            try
            {
                // Encoding.ASCII writes '?' for any character above 127; ContentLength is the byte
                // count sent.
                byte[] byteArray = Encoding.ASCII.GetBytes(data);

                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);
                webRequest.Method = "POST";
                webRequest.ContentType = "application/x-www-form-urlencoded";
                webRequest.ContentLength = byteArray.Length;

                using (Stream dataStream = webRequest.GetRequestStream())
                {
                    dataStream.Write(byteArray, 0, byteArray.Length);
                    dataStream.Close();
                }

                using (WebResponse webResponse = webRequest.GetResponse())
                using (StreamReader reader = new StreamReader(webResponse.GetResponseStream()))
                {
                    retMessage = reader.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                // The message is written to the console and the exception is rethrown with its
                // stack intact, so callers still see the failure.
                throw;
            }
            // The reply is trimmed and given a single trailing newline, so an empty reply returns
            // "\n".
            return retMessage.Trim() + "\n";
        }
    }
}
