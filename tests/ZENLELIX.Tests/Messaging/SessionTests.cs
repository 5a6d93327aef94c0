/*
 * Checks the session handshake of LoggerNetBase against the server of the StandIn collection.
 * ConnectToServer must query the server and log on, a wrong password must be reported through
 * OnError, and two clients sharing one router must each receive only the replies for their own
 * session. QueryingClient overrides the handlers for the query response and the log-on
 * acknowledgement, so it can count answers and signal the threads that wait on them.
 */
using System.Threading;
using Xunit;
using ZENLELIX.Tools.LoggerNet;
using ZENLELIX.Tools.LoggerNet.ServerInterface;
using ZENLELIX.Tools.Messaging;

namespace ZENLELIX.Tests.Messaging
{
    [Collection("StandIn")]
    public class SessionTests
    {
        class QueryingClient : LoggerNetBase
        {
            public QueryingClient()
            {
            }

            /// <summary>
            /// Passing another client makes this one share that client's router; second is built
            /// this way below.
            /// </summary>
            public QueryingClient(LoggerNetBase serverBase)
                : base(serverBase)
            {
            }

            public int Answers;
            public string Server;
            public readonly ManualResetEventSlim LoggedOn = new ManualResetEventSlim();
            public readonly SemaphoreSlim Answered = new SemaphoreSlim(0);

            protected override void queryServerResponse(object sender, string serverName, string releaseVersion)
            {
                Server = serverName + " " + releaseVersion;
                // Interlocked is used because the count is written on the receiving thread and
                // read by the test thread.
                Interlocked.Increment(ref Answers);
                Answered.Release();
            }

            protected override void logOnAck(object sender, TransStatusServerArgs args)
            {
                // The base handler runs before the event is set, so whatever it raises has
                // finished by the time a waiting test reads ack or error.
                base.logOnAck(sender, args);
                LoggedOn.Set();
            }
        }

        [Fact]
        public void ConnectToServer_QueriesAndLogsOn_AndAWrongPasswordIsRefused()
        {
            using (var client = new QueryingClient())
            {
                TransStatusServerArgs ack = null;
                client.OnLogOnAck += (sender, e) => ack = e;
                client.ConnectToServer();

                Assert.True(client.Answered.Wait(StandInFixture.Timeout));
                Assert.Equal("LoggerNetStandIn 1.0", client.Server);
                Assert.True(client.LoggedOn.Wait(StandInFixture.Timeout));
                Assert.True(ack.status);
            }

            // The password sits in shared settings, so finally restores it for the other tests
            // even if an assertion fails.
            LNServerProperties.Default.Password = "wrong";
            try
            {
                using (var client = new QueryingClient())
                {
                    ReasonEventArgs error = null;
                    client.OnError += (sender, e) => error = e;
                    client.ConnectToServer();

                    // A refused log-on still reaches logOnAck, so LoggedOn is set, and by then the
                    // error must already carry LogonFailed.
                    Assert.True(client.LoggedOn.Wait(StandInFixture.Timeout));
                    Assert.Equal((uint)ErrorCodes.LogonFailed, error.code);
                }
            }
            finally
            {
                LNServerProperties.Default.Password = StandInFixture.Password;
            }
        }

        [Fact]
        public void ClientsSharingAConnection_EachGetTheRepliesOfTheirOwnSession()
        {
            using (var first = new QueryingClient())
            using (var second = new QueryingClient(first))
            {
                // Connecting only second must also log first on, because both clients wait for
                // their own acknowledgement.
                second.ConnectToServer();
                Assert.True(first.LoggedOn.Wait(StandInFixture.Timeout));
                Assert.True(second.LoggedOn.Wait(StandInFixture.Timeout));
                Assert.Same(first.MessageRouter, second.MessageRouter);
                Assert.NotEqual(first.SessionNumber, second.SessionNumber);

                // Only second queries here; each client must end with exactly one answer, the one
                // from its own connect, which shows the reply went only to second's session.
                second.QueryServerCommand();

                Assert.True(second.Answered.Wait(StandInFixture.Timeout));
                Assert.Equal(1, first.Answers);
                Assert.Equal(1, second.Answers);
            }
        }
    }
}
