// Stand-in for Enterprise Library Logging, which no registry serves in the version this service
// calls: only the members the service uses. Logger.Write appends each entry as one line to the
// file its "LogFileName" extended property names, or to standard output when it has none.
using System;
using System.Collections;
using System.IO;
using System.Text;

namespace Microsoft.Practices.EnterpriseLibrary.Logging
{
    public enum Severity
    {
        Information,
        Error
    }

    public class LogEntry
    {
        public string Message { get; set; }
        public string Category { get; set; }
        public Severity Severity { get; set; }
        public Hashtable ExtendedProperties { get; } = new Hashtable();
    }

    public static class Logger
    {
        private static readonly object writeLock = new object();

        public static void Write(LogEntry entry)
        {
            StringBuilder line = new StringBuilder();
            line.AppendFormat("{0:yyyy-MM-dd HH:mm:ss.fff}\t{1}\t{2}\t{3}", DateTime.Now, entry.Severity, entry.Category, entry.Message);
            foreach (DictionaryEntry property in entry.ExtendedProperties)
                line.AppendFormat("\t{0}={1}", property.Key, property.Value);

            string fileName = entry.ExtendedProperties["LogFileName"] as string;
            lock (writeLock)
            {
                if (fileName == null)
                {
                    Console.WriteLine(line);
                    return;
                }
                string folder = Path.GetDirectoryName(Path.GetFullPath(fileName));
                Directory.CreateDirectory(folder);
                File.AppendAllText(fileName, line + Environment.NewLine);
            }
        }
    }
}
