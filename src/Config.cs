/*
 * Exposes the saved settings as static properties, each passing straight through to AppConfig
 * under a fixed key, so every read reopens the config file; it also holds a version constant and a
 * proxy.
 */
using System.Net;

namespace tubetilla
{
    class Config
    {
        public const int versionCode = 7;

        public static string videoDirectory
        {
            get
            {
                return AppConfig.Get("VideoDirectory");
            }
            set
            {
                AppConfig.Set("VideoDirectory", value);
            }
        }
        public static string name
        {
            get
            {
                return AppConfig.Get("Name");
            }
            set
            {
                AppConfig.Set("Name", value);
            }
        }

        public static string code
        {
            get
            {
                return AppConfig.Get("Code");
            }
            set
            {
                AppConfig.Set("Code", value);
            }
        }
        /// <summary>
        /// Unlike the properties above, this is a plain field held in memory and is not written to
        /// the config file.
        /// </summary>
        public static WebProxy proxy;
    }
}
