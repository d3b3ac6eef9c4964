/*
 * Drives SessionProxy over a real loopback TCP session between a Loopback.Host and a
 * Loopback.Client. It covers dispatch to [MessageHandler] methods and correlation of async replies
 * with their originating task. It also covers tagging messages with a user, which the peer echoes
 * back until the reference is removed. Last comes credential authentication, which raises both
 * sides to Authenticated. Handlers run on session threads and hand results to the test through
 * blocking collections.
 */
using System;
using System.Collections.Concurrent;
using Torleren.PelnoVik.PlatformMessages;
using Torleren.Platform.Tasks;
using Torleren.Platform.Transport;
using Torleren.Platform.Transport.Authentication;
using Xunit;
using static Torleren.Transport.Tests.Loopback;

namespace Torleren.Transport.Tests
{
    public class SessionProxyTests
    {
        /// <summary>
        /// A consumer's message handlers, found by the dispatcher through [MessageHandler].
        /// </summary>
        private sealed class Handlers
        {
            public readonly BlockingCollection<Tuple<EchoReply, ITask>> Replies = new BlockingCollection<Tuple<EchoReply, ITask>>();

            [MessageHandler(typeof(EchoRequest))]
            private void OnRequest(SessionProxy sender, IMessage message, ITask originatingTask)
            {
                var request = (EchoRequest)message;
                // A request with the text "ignore" gets no reply, which leaves its sender's
                // request pending; any other text comes back upper-cased under the same TaskId.
                if (request.Text != "ignore")
                {
                    sender.Send(new EchoReply { TaskId = request.TaskId, Text = request.Text.ToUpperInvariant() });
                }
            }

            [MessageHandler(typeof(EchoReply))]
            private void OnReply(SessionProxy sender, IMessage message, ITask originatingTask, IUser user)
            {
                // originatingTask is the task the request was sent with, as the test asserts.
                Replies.Add(Tuple.Create((EchoReply)message, originatingTask));
            }
        }

        [Fact]
        public void DispatchesByHandlerAttributeAndCorrelatesRepliesUntilDisconnect()
        {
            int port = FreePort();
            var host = Host.Tcp(port);
            // Each server-side proxy gets its own Handlers instance; the test reads only the
            // client's instance.
            host.Prepare = p => p.RegisterMessageDispatcher(new Handlers(), new MessageDispatcher<Handlers>());
            host.Start();
            var client = Client.Tcp(port);
            var handlers = new Handlers();
            client.Proxy.RegisterMessageDispatcher(handlers, new MessageDispatcher<Handlers>());
            client.Start();
            // Waits until the server side is connected as well.
            Take(host.Proxies);

            var task = new Task(client.TaskQueue, t => { });
            var failed = new BlockingCollection<ITask>();
            // Sent from the session's queue, as the product's callers do, so the reply cannot be
            // dispatched before the request is recorded.
            new Task(client.TaskQueue, t => client.Proxy.SendAsyncRequest(new EchoRequest { TaskId = client.Proxy.NextMessageId(), Text = "abc" }, task, failed.Add)).EnqueueAndWait();
            // The TaskId taken from NextMessageId ties the reply to the task passed with the
            // request: "abc" comes back as "ABC" carrying that same task.
            var reply = Take(handlers.Replies);
            Assert.Equal("ABC", reply.Item1.Text);
            Assert.Same(task, reply.Item2);

            // A request still waiting for its reply fails when the session goes down.
            var pending = new Task(client.TaskQueue, t => { });
            new Task(client.TaskQueue, t => client.Proxy.SendAsyncRequest(new EchoRequest { TaskId = client.Proxy.NextMessageId(), Text = "ignore" }, pending, failed.Add)).EnqueueAndWait();
            // Nothing answers the "ignore" request, so it is still pending when the server stops
            // listening.
            host.Dispose();
            Assert.Same(pending, Take(failed));
            // After pending is taken the collection is empty, so the answered request never
            // reached the failure callback.
            Assert.Equal(0, failed.Count);
            client.Stop();
        }

        [Fact]
        public void MessagesTaggedWithAUserReachThePeerUntilTheUserIsRemoved()
        {
            int port = FreePort();
            var serverReceived = new BlockingCollection<Tuple<PeerValidation, IUser>>();
            var host = Host.Tcp(port);
            // Every server-side proxy collects PeerValidation messages together with the user each
            // one was tagged with.
            host.Prepare = p => p.RegisterReceivedUserMessageHandler(typeof(PeerValidation),
                (sender, message, task, user) => serverReceived.Add(Tuple.Create((PeerValidation)message, user)));
            using (host.Start())
            {
                var client = Client.Tcp(port);
                var clientReceived = new BlockingCollection<Tuple<IMessage, IUser>>();
                client.Proxy.RegisterReceivedUserMessageHandler(typeof(PeerValidationAck), (s, m, t, u) => clientReceived.Add(Tuple.Create(m, u)));
                client.Start();
                var serverProxy = Take(host.Proxies);

                var alice = new User("alice", new[] { new RoleIdentity("operator") });
                client.Proxy.Send(Validation("drv"), alice);
                var tagged = Take(serverReceived);
                // The server learns the user's name and role from the tag.
                Assert.Equal("alice", tagged.Item2.UserName);
                Assert.Equal("operator", ((User)tagged.Item2).Roles[0].Name);

                serverProxy.Send(new PeerValidationAck(default(LogicalUnitID), true), tagged.Item2);
                // Replying with the server's user object brings back the client's own alice
                // instance, not just an equal one.
                Assert.Same(alice, Take(clientReceived).Item2);

                client.Proxy.Send(Validation("untagged"));
                // A message sent without a user arrives with a null user.
                Assert.Null(Take(serverReceived).Item2);

                client.Proxy.RemoveUserReference(alice);
                // Gives the removal time to take effect before the server sends again.
                System.Threading.Thread.Sleep(300);
                serverProxy.Send(new PeerValidationAck(default(LogicalUnitID), true), tagged.Item2);
                serverProxy.Send(new PeerValidationAck(default(LogicalUnitID), false));
                // The acknowledgement tagged with the removed user never reaches the client
                // handler, so the next item is the untagged one with Success false.
                var next = Take(clientReceived);
                Assert.Null(next.Item2);
                Assert.False(((PeerValidationAck)next.Item1).Success);
                client.Stop();
            }
        }

        private sealed class Validator : IUserValidator<AimCredential>
        {
            /// <summary>
            /// Accepts only the one password the test treats as right and grants the engineer role;
            /// any other credential yields null.
            /// </summary>
            public IUserInfo<AimCredential> Validate(AimCredential credential)
            {
                return credential.Password == "secret" ? new AimUserInfo(credential, new[] { new RoleIdentity("engineer") }) : null;
            }
        }

        [Fact]
        public void AuthenticationRaisesTheLevelOfBothSessions()
        {
            int port = FreePort();
            var serverLevels = new BlockingCollection<SessionAuthenticationLevel>();
            var host = Host.Tcp(port);
            host.Prepare = p =>
            {
                p.SetAuthenticator(new Validator());
                // The Unauthenticated level is filtered out, so only raised levels reach
                // serverLevels.
                p.AuthenticationChanged += s => { if (s.AuthenticationLevel != SessionAuthenticationLevel.Unauthenticated) serverLevels.Add(s.AuthenticationLevel); };
            };
            using (host.Start())
            {
                var client = Client.Tcp(port);
                var results = new BlockingCollection<AuthenticationCompletedEventArgs<AimCredential>>();
                client.Proxy.RegisterAuthenticationCompletedEventHandler<AimCredential>((s, e) => results.Add(e));
                client.Start();
                var serverProxy = Take(host.Proxies);
                Assert.Equal(SessionAuthenticationLevel.Unauthenticated, serverProxy.AuthenticationLevel);

                var authenticator = client.Proxy.GetAuthenticator<AimCredential>();
                authenticator.Authenticate(new AimCredential("bob", "wrong"));
                // A wrong password completes with Invalid and leaves no user info behind.
                Assert.Equal(SessionAuthenticationLevel.Invalid, Take(results).AuthenticationLevel);
                Assert.Null(authenticator.UserInfo);

                authenticator.Authenticate(new AimCredential("bob", "secret"));
                var result = Take(results);
                Assert.Equal(SessionAuthenticationLevel.Authenticated, result.AuthenticationLevel);
                Assert.Equal("bob", result.UserInfo.UserName);
                // The server proxy raised its own level as well.
                Assert.Equal(SessionAuthenticationLevel.Authenticated, Take(serverLevels));
                Assert.Equal(SessionAuthenticationLevel.Authenticated, client.Proxy.AuthenticationLevel);

                // The server's user info carries the role its Validator granted.
                var serverUser = (AimUserInfo)serverProxy.GetAuthenticator<AimCredential>().UserInfo;
                Assert.Equal("engineer", serverUser.Roles[0].Name);
                client.Stop();
            }
        }
    }
}
