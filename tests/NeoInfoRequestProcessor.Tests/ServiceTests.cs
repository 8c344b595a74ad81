/*
 * End-to-end tests that copy the built service program into a new temp folder, write its
 * .exe.config with the chosen settings and run it under mono. MONO_PATH points at the build
 * output, and the event log is written to files inside the folder. Closing standard input stops
 * the service. Its output is read from the start and awaited after it exits. One test reads event
 * log files to check the entries written on a failed start or a bad interval, and another runs the
 * install command twice to check reinstallation.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Messaging;
using System.Threading.Tasks;
using MideVio.Neo.QueueMessage;
using Xunit;

namespace MideVio.Neo.InfoRequestProcessor.Tests
{
    /// <summary>
    /// Runs the service program under Mono, as the README starts it, from a folder of its own
    /// that holds its configuration, log files and event log.
    /// </summary>
    public class ServiceTests
    {
        /// <summary>The test's output folder, which holds the built program and the stand-ins.</summary>
        private static readonly string binFolder = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own folder and queue
        /// paths and shares no config, logs or queues.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly string infoQueue = Queues.NewPath(), responseQueue = Queues.NewPath(), planRequestQueue = Queues.NewPath();
        /// <summary>Read from the start, so that the service never blocks on a full pipe.</summary>
        private Task<string> output;

        [Fact]
        public async Task AnswersAnInfoRequestAndStopsAtTheEndOfItsInput()
        {
            // The plan request is left in its queue, so the answer expected is Waiting.
            string requestId = Queues.Send(planRequestQueue, "plan", null).Id;
            // The info request carries the plan request's Id as its CorrelationId. Its own Id must
            // come back as the response's CorrelationId and also names the log file.
            string infoRequestId = Queues.Send(infoQueue, Queues.InfoRequest(), requestId).Id;

            // An interval of 200 ms keeps polling quick, and the process queue is a fresh, empty
            // path.
            using (Process service = Start("200", Queues.NewPath()))
            {
                Message response = Queues.Receive(responseQueue, typeof(NeoResponseMessage), 30);
                // The end of standard input is the stop signal, and the service writes its
                // stopping line before the process exits.
                service.StandardInput.Close();
                Assert.True(service.WaitForExit(30000));
                Assert.Contains("Service NeoInfoRequestProcessor is stopping.", await output);

                NeoResponseMessage body = (NeoResponseMessage)response.Body;
                Assert.Equal("NeoInfoRequestResponse", response.Label);
                Assert.Equal(infoRequestId, response.CorrelationId);
                Assert.Equal(ResponseType.Waiting, body.ResponseStatus.value);
                Assert.Equal("Plant", body.RequestOwner.locationName);
                // The log file is the info request Id with each backslash replaced by '#', placed
                // under the configured logs/ folder.
                Assert.True(File.Exists(Path.Combine(folder, "logs", infoRequestId.Replace('\\', '#') + ".log")));
            }
        }

        [Fact]
        public void FailsToStartWhenAQueuePathIsMissing()
        {
            // A null process queue leaves out the ProcessQueuePath key, so starting fails and the
            // process must end without its input being closed.
            using (Process service = Start("200", null))
            {
                Assert.True(service.WaitForExit(30000));
                // EntryType 1 is Error. The second check finds the failed-start entry and requires
                // it to hold the exception's configuration message.
                Assert.Contains("EntryType: 1", EventLogEntry("Configuration value ProcessQueuePath is missing."));
                Assert.Contains("Configuration value ProcessQueuePath is missing.", EventLogEntry("Service cannot be started."));
            }
        }

        [Fact]
        public void WarnsAndKeepsGoingOnABadInterval()
        {
            // "soon" is not a number, so the interval setting is invalid.
            using (Process service = Start("soon", Queues.NewPath()))
            {
                // Still running after 3 s shows the bad interval did not stop the service.
                // EntryType 2 is Warning, and the entry names the 15000 ms fallback.
                Assert.False(service.WaitForExit(3000));
                Assert.Contains("EntryType: 2", EventLogEntry("default interval of 15000 ms is used"));
                service.StandardInput.Close();
                Assert.True(service.WaitForExit(30000));
            }
        }

        [Fact]
        public void InstallsTheServiceAndReinstallsItWhenItExists()
        {
            Directory.CreateDirectory(folder);
            // The second run finds the name left by the first in InstalledServices.txt and deletes
            // it before adding it again, so the list ends with one line.
            string firstRun = Install(), secondRun = Install();

            Assert.Contains("Service NeoInfoRequestProcessor has been successfully installed.", firstRun);
            Assert.Contains("Service NeoInfoRequestProcessor already exists. Service will be stopped and deleted for reinstallation...", secondRun);
            Assert.Contains("Service deleted for reinstallation. Delete function result code is 0.", secondRun);
            Assert.Equal(new[] { "NeoInfoRequestProcessor" }, File.ReadAllLines(Path.Combine(folder, "InstalledServices.txt")));
        }

        /// <summary>Runs the README's install command in the test's folder and returns its output.</summary>
        private string Install()
        {
            // Both paths are quoted so that spaces in the build folder stay inside one argument.
            ProcessStartInfo start = new ProcessStartInfo("mono", string.Format("\"{0}\" \"{1}\"", Path.Combine(binFolder, "InstallUtil.exe"), Path.Combine(binFolder, "NeoInfoRequestProcessor.exe")))
            {
                WorkingDirectory = folder,
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (Process install = Process.Start(start))
            {
                // All output is read before WaitForExit so that a full pipe cannot block the
                // child.
                string installOutput = install.StandardOutput.ReadToEnd();
                install.WaitForExit();
                Assert.Equal(0, install.ExitCode);
                return installOutput;
            }
        }

        private Process Start(string timerInterval, string processQueue)
        {
            Directory.CreateDirectory(folder);
            // The copy lets the program find its .exe.config beside it in the test folder, while
            // its references load from MONO_PATH.
            File.Copy(Path.Combine(binFolder, "NeoInfoRequestProcessor.exe"), Path.Combine(folder, "NeoInfoRequestProcessor.exe"));
            string settings = string.Join(Environment.NewLine, new[]
            {
                Setting("InfoProcessorTimerInterval", timerInterval), Setting("InfoQueuePath", infoQueue),
                Setting("ResponseQueuePath", responseQueue), Setting("RequestQueuePath", planRequestQueue),
                Setting("ProcessQueuePath", processQueue), Setting("VersionInfo", "1.0"), Setting("LogFilePath", "logs/")
            });
            File.WriteAllText(Path.Combine(folder, "NeoInfoRequestProcessor.exe.config"), "<configuration><appSettings>" + settings + "</appSettings></configuration>");

            ProcessStartInfo start = new ProcessStartInfo("mono", "NeoInfoRequestProcessor.exe")
            {
                WorkingDirectory = folder,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            start.EnvironmentVariables["MONO_PATH"] = binFolder;
            // With local:<folder>, Mono's EventLog writes entries as files under that folder,
            // which EventLogEntry reads.
            start.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + Path.Combine(folder, "events");
            Process service = Process.Start(start);
            output = service.StandardOutput.ReadToEndAsync();
            return service;
        }

        private static string Setting(string key, string value)
        {
            // A null value yields an empty string, so that key is absent from appSettings
            // altogether.
            return value == null ? string.Empty : string.Format("<add key=\"{0}\" value=\"{1}\" />", key, value);
        }

        /// <summary>The event log entry that holds the text, or an empty string.</summary>
        private string EventLogEntry(string text)
        {
            string events = Path.Combine(folder, "events");
            if (!Directory.Exists(events)) return string.Empty;
            // Searches every subfolder and returns the text of the first entry file that contains
            // the string.
            return Directory.GetFiles(events, "*.log", SearchOption.AllDirectories).Select(File.ReadAllText).FirstOrDefault(entry => entry.Contains(text)) ?? string.Empty;
        }
    }
}
