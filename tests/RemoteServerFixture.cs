using System;
using System.IO;
using Xunit;

namespace RalsaRio.Tests
{
    /// <summary>
    /// The remote stand-in on 127.0.0.1:3050/3051 over its data copied beside the tests, shared by every
    /// test class marked [Collection("RemoteServer")]. They run alone, after the tests that run in parallel,
    /// because they sign in and out and connect, which the program keeps in GlobalStates (hold /tmp/ralsario.lock).
    /// </summary>
    public class RemoteServerFixture : IDisposable
    {
        public RemoteServer.Server Server { get; } = new RemoteServer.Server(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RemoteServerData"));

        public RemoteServerFixture()
        {
            Server.Start();
        }

        public void Dispose()
        {
            Server.Stop();
        }
    }

    [CollectionDefinition("RemoteServer", DisableParallelization = true)]
    public class RemoteServerCollection : ICollectionFixture<RemoteServerFixture>
    {
    }
}
