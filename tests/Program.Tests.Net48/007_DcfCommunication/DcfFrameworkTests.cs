/*
 * Checks that a DcfFramework with no destinations configured refuses a message built for the
 * database target and creates no outbox folder. The constructor points the outbox environment
 * variable at a fresh temp folder, and Dispose clears the variable and removes the folder.
 */
using System;
using System.IO;
using System.Linq;
using DcfCommunication;
using DcfCommunication.Abstracts;
using Xunit;

namespace Program.Tests.Net48.DcfCommunication
{
    // The outbox folder is named by a process-wide environment variable: these classes run one at a time.
    [Collection("Outbox")]
    public class DcfFrameworkTests : IDisposable
    {
        private readonly string _outbox = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public DcfFrameworkTests()
        {
            Environment.SetEnvironmentVariable("DIAL_COMMUNICATION_OUTBOX", _outbox);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("DIAL_COMMUNICATION_OUTBOX", null);
            if (Directory.Exists(_outbox)) Directory.Delete(_outbox, true);
        }

        [Fact]
        public void NoDestinationsSendsNothing()
        {
            using (var framework = new DcfFramework())
            {
                // SendMessage returns false when there is nowhere to deliver the message.
                Assert.False(framework.SendMessage(framework.CreateMessageForSendingUlds(new byte[] { 1 }, KnownTargets.Database)));
            }

            // Checked after disposal: since nothing was sent, the folder was never created.
            Assert.False(Directory.Exists(_outbox));
        }
    }
}
