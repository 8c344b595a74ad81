/*
 * Reads the processor services' settings from appSettings through ConfigurationManager. The timer
 * interval and the queue path go through GetRequired, so an absent or empty key throws
 * ConfigurationErrorsException at the call. The version and log path are read as they stand and
 * may be null. The interval is parsed into a double of milliseconds.
 */
using System.Configuration;
using System.Globalization;

namespace MideVio.Neo.SharedLibrary
{
    /// <summary>
    /// Processor servislerinin ayarlarını programın appSettings bölümünden okur
    /// </summary>
    public static class ProcessorConfigurationView
    {
        /// <summary>Timer aralığı (ms); eksik ya da sayı olmayan değer hata verir</summary>
        public static TimerIntervalData GetTimerIntervalData(string key)
        {
            // Invariant culture makes "1.5" read as 1.5 whatever the machine's locale is. A
            // non-numeric value such as "soon" makes double.Parse throw FormatException, while an
            // empty or absent one throws ConfigurationErrorsException before parsing.
            return new TimerIntervalData { Interval = double.Parse(GetRequired(key), CultureInfo.InvariantCulture) };
        }

        /// <summary>Kuyruk yolu; eksik değer hata verir</summary>
        public static MsmqData GetMsmqData(string key)
        {
            return new MsmqData { Path = GetRequired(key) };
        }

        /// <summary>
        /// Neither key is required here: an absent key leaves its property null instead of
        /// throwing.
        /// </summary>
        public static ProcessorSettings GetProcessorSettings()
        {
            return new ProcessorSettings
            {
                VersionInfo = ConfigurationManager.AppSettings["VersionInfo"],
                LogFilePath = ConfigurationManager.AppSettings["LogFilePath"]
            };
        }

        private static string GetRequired(string key)
        {
            string value = ConfigurationManager.AppSettings[key];
            // An empty value counts as missing, the same as an absent key, which AppSettings
            // returns as null.
            if (string.IsNullOrEmpty(value))
                throw new ConfigurationErrorsException(string.Format("Configuration value {0} is missing.", key));
            return value;
        }
    }

    public class TimerIntervalData
    {
        public double Interval { get; set; }
    }

    public class MsmqData
    {
        public string Path { get; set; }
    }

    public class ProcessorSettings
    {
        public string VersionInfo { get; set; }
        public string LogFilePath { get; set; }
    }
}
