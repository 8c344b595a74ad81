/*
 * Tests InfoProcessManager against broker queues with fresh paths. A theory takes a plan request
 * off its queue, places a copy correlated to it in the process queue, in that queue's journal or
 * nowhere, and checks the reported stage. Other tests check the per-request log files, the
 * null-path checks in the constructor and configuration reads.
 */
using System;
using System.IO;
using System.Messaging;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using MideVio.Neo.QueueMessage;
using Xunit;

namespace MideVio.Neo.InfoRequestProcessor.Tests
{
    public class InfoProcessManagerTests
    {
        /// <summary>
        /// The request has left the plan request queue; a copy carrying its Id as CorrelationId
        /// stands in the process queue, in that queue's journal, or nowhere.
        /// </summary>
        [Theory]
        [InlineData(ResponseType.Processing, "")]
        [InlineData(ResponseType.Processed, ";JOURNAL")]
        [InlineData(ResponseType.Unknown, null)]
        public void AnswersTheStageOfTheRequest(ResponseType expected, string processQueueSuffix)
        {
            string planRequestQueue = Queues.NewPath(), processQueue = Queues.NewPath(), infoQueue = Queues.NewPath();
            string requestId = Queues.Send(planRequestQueue, "plan", null).Id;
            // Receiving takes the request off the plan request queue, so each case depends only on
            // where the correlated copy stands.
            Queues.Receive(planRequestQueue, typeof(string), 5);
            // The suffix picks the target: "" sends to the process queue itself, ";JOURNAL" sends
            // to its journal, and null sends nothing.
            if (processQueueSuffix != null) Queues.Send(processQueue + processQueueSuffix, "process", requestId);
            Queues.Send(infoQueue, Queues.InfoRequest(), requestId);
            Message infoRequest = Queues.Receive(infoQueue, typeof(NeoAbortInfoMessage), 5);

            Message response = new InfoProcessManager(planRequestQueue, processQueue, null).ProcessInfoRequest(infoRequest);

            NeoResponseMessage body = (NeoResponseMessage)response.Body;
            Assert.Equal(expected, body.ResponseStatus.value);
            // The response correlates with the info request's own Id, not with the plan request Id
            // that the request asked about.
            Assert.Equal(infoRequest.Id, response.CorrelationId);
            Assert.Equal("Operator", body.RequestOwner.name);
        }

        [Fact]
        public void WritesARequestsLogLinesToItsOwnFile()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;

            // Both lines share the request id abc\17, so they must land in the same file, in the
            // order they were written.
            InfoProcessManager.SendLogMessage("first line", @"abc\17", "ref", folder, Severity.Information);
            InfoProcessManager.SendLogMessage("second line", @"abc\17", "ref", folder, Severity.Error);
            InfoProcessManager.SendLogMessage("no request", " ", "ref", folder, Severity.Information);

            // The file name is the request id with its backslash turned into '#'.
            string[] lines = File.ReadAllLines(folder + "abc#17.log");
            Assert.Equal(2, lines.Length);
            Assert.Contains("first line", lines[0]);
            Assert.Contains("second line", lines[1]);
            // The blank " " request id created no file of its own, so abc#17.log is the only file
            // in the folder.
            Assert.Single(Directory.GetFiles(folder));
        }

        [Fact]
        public void RefusesAMissingQueuePathAndReadsConfiguration()
        {
            Assert.Throws<ArgumentNullException>(() => new InfoProcessManager(null, Queues.NewPath(), null));
            Assert.Throws<ArgumentNullException>(() => new InfoProcessManager(Queues.NewPath(), null, null));
            // GetConfigData returns the test configuration's "1.0", and null rather than an
            // exception for an absent key.
            Assert.Equal("1.0", InfoProcessManager.GetConfigData("VersionInfo"));
            Assert.Null(InfoProcessManager.GetConfigData("NoSuchKey"));
        }
    }
}
