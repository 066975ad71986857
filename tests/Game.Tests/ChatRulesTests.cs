/*
 * Tests chat rules in this process without a server program: bad-word masking through
 * TextValidator, the order in which a TyrantClient hands queued messages on, and how a socket read
 * ends when the peer closes partway through a message. The class is in the "player loop"
 * collection, so xUnit never runs it alongside other tests in that collection, and Dispose resets
 * PlayerLoop after each test so objects made in one test don't reach the next.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Xunit;

[Collection("player loop")]
public class ChatRulesTests : IDisposable
{
    public void Dispose() { PlayerLoop.Reset(); }

    // The shipped bad words, as the server and a client load them from the settings folder.
    [Fact]
    public void BadWordsAreCleanedOnTheServerAndOnTheClient()
    {
        GameObject settings = new GameObject("Settings");
        settings.AddComponent<MasterServerSettings>();
        settings.AddComponent<MasterSettings>();
        // Both settings components are on a "Settings" object before either call; every masked
        // word becomes four asterisks whatever its case or length, as "Darn", "HECK", "crap" and
        // "darn" show.
        Assert.Equal("****, what the **** is this ****?", TextValidator.CleanUpServerText("Darn, what the HECK is this crap?"));
        Assert.Equal("**** it", TextValidator.CleanUpText("darn it"));
        Assert.Equal("a clean line", TextValidator.CleanUpText("a clean line"));
    }

    /// <summary>
    /// Records the serverMessageCounter of each message handed to OnIncomingData so the hand-on
    /// order can be checked; SetPortAndIP does nothing here, and Reading exposes the base class's
    /// streamBeingReadFrom flag.
    /// </summary>
    class RecordingClient : TyrantClient<ChatMessages, ChatMessage>
    {
        public readonly List<int> received = new List<int>();

        public override void SetPortAndIP() { }

        public override void OnIncomingData(ChatMessages input) { received.Add(input.serverMessageCounter); }

        public bool Reading { get { return streamBeingReadFrom; } }
    }

    static ChatMessages Counted(int counter)
    {
        var message = new ChatMessages();
        // The counter is a byte, so it holds 0 to 255, and the wrap case below goes from 255 to 0.
        message.serverMessageCounter = (byte)counter;
        return message;
    }

    // The first message starts the count; after that each goes on in counter order, a later one waits for the
    // ones before it, and 0 (the wrap after 255) is always taken.
    [Fact]
    public void MessagesAreHandedOnInTheServersCounterOrder()
    {
        var client = new RecordingClient();
        client.messagesToProcess = new List<ChatMessages> { Counted(5), Counted(7), Counted(6), Counted(9) };
        // Trace: 5 comes first and sets the count, 7 waits, 6 follows 5, then 7 follows 6; 9 waits
        // because 8 is not yet queued.
        client.FixedUpdate();
        Assert.Equal(new[] { 5, 6, 7 }, client.received);

        client.messagesToProcess.Add(Counted(8));
        client.FixedUpdate();
        Assert.Equal(new[] { 5, 6, 7, 8, 9 }, client.received);

        // With lastServerAction at 255 the next expected counter is 0, so 1, queued before 0,
        // still waits for it.
        client.lastServerAction = 255;
        client.messagesToProcess.Add(Counted(1));
        client.messagesToProcess.Add(Counted(0));
        client.FixedUpdate();
        Assert.Equal(new[] { 5, 6, 7, 8, 9, 0, 1 }, client.received);
    }

    // A read of a message that the server leaves partway through ends with the connection.
    [Fact]
    public void AReadEndsWhenTheServerGoesPartwayThroughAMessage()
    {
        new GameObject("Settings").AddComponent<MasterSettings>();
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        // Port 0 makes the system choose a free port, read back from LocalEndpoint.
        var client = new RecordingClient { ip = "127.0.0.1", port = ((IPEndPoint)listener.LocalEndpoint).Port };
        // Polls up to 500 times, 10 ms apart (about five seconds), running FixedUpdate each time,
        // and returns whether Reading reached the wanted value.
        Func<bool, bool> reading = wanted =>
        {
            for (int i = 0; i < 500 && client.Reading != wanted; i++)
            {
                Thread.Sleep(10);
                client.FixedUpdate();
            }
            return client.Reading == wanted;
        };
        try
        {
            Assert.True(client.ConnectToServer());
            using (TcpClient server = listener.AcceptTcpClient())
            {
                // The length prefix announces 100 bytes but only 10 follow before the server side
                // is disposed, leaving the client partway through a message.
                server.GetStream().Write(BitConverter.GetBytes(100), 0, 4);
                server.GetStream().Write(new byte[10], 0, 10);
                Assert.True(reading(true));
            }
            Assert.True(reading(false), "the read goes on");
        }
        finally
        {
            client.CloseSocket();
            listener.Stop();
        }
    }
}
