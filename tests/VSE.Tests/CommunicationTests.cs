using System.Collections.Generic;
using System.Xml.Linq;
using FrameWork.Communication3.CLR;
using Xunit;

namespace VSE.Tests
{
    public class CommunicationTests
    {
        private class RecordingServer : CommunicationsServerInterface
        {
            public readonly List<string> Received = new List<string>();

            public override void ProcessXml(Xml p_msg)
            {
                Received.Add(p_msg.GetDataString());
            }
        }

        [Fact]
        public void ProgressMessageReachesOnlyTheServerAtItsAddress()
        {
            Utilities.SetLibraryIdentifier("VSE_ADV_");
            var progress = new RecordingServer();
            var other = new RecordingServer();
            new Server("vseprogress:command", progress);
            new Server("other:command", other);

            string message = new XElement("refresh", new XAttribute("value", 40)).ToString();
            new Xml(message).Send("vseprogress:command");

            // Send is expected to deliver before it returns, with no wait in between.
            Assert.Equal(new[] { message }, progress.Received);
            Assert.Empty(other.Received);
        }

        [Fact]
        public void LibraryIdentifierKeepsProgramsApart()
        {
            // Under another identifier, a server at the same address must get nothing.
            Utilities.SetLibraryIdentifier("OTHER_");
            var server = new RecordingServer();
            new Server("apart:command", server);

            Utilities.SetLibraryIdentifier("VSE_ADV_");
            new Xml("<refresh/>").Send("apart:command");

            Assert.Empty(server.Received);
        }
    }
}
