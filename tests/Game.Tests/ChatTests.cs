/*
 * Runs chat end to end with TestGame: the server and a second client are separate host processes
 * fed commands on standard input, while the first client's master room runs in this process,
 * driven through game.commands and PlayerLoop frames. Lines() reads the text of every InputField
 * under the General channel's message list, and Shows checks whether any line contains a text;
 * most assertions wait on it through TestGame.FramesUntil. The third test instead loads the Server
 * scene here and probes its TyrantChatServer with raw TcpClient sockets.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

[Collection("player loop")]
public class ChatTests : IDisposable
{
    readonly TestGame game = new TestGame();

    public void Dispose() { game.Dispose(); }

    // The lines on the General channel of the master room in this process.
    static string[] Lines()
    {
        GameObject lines = GameObject.Find(TestGame.CHAT + "General/chat scroll view/Viewport/chat messages");
        return lines.GetComponentsInChildren<InputField>().Select(field => field.text).ToArray();
    }

    static bool Shows(string text) { return Lines().Any(line => line.Contains(text)); }

    // The server program, Alice in this process's master room and Bob's client program: Alice speaks, then Bob
    // comes, gets the history, answers with the send button and leaves.
    [Fact]
    public void ALineReachesEveryClientWithHistoryAndConnectLines()
    {
        var serverOut = new StringBuilder();
        var bobOut = new StringBuilder();
        Process server = TestGame.Host(serverOut, "server", "-settingsDir", game.Settings("server"));
        Process bob = null;
        // Records whether a Custom folder already sat beside the test binaries, so the finally
        // block deletes only one that this run made.
        bool customExisted = Directory.Exists(Path.Combine(AppContext.BaseDirectory, "Custom"));
        try
        {
            // The server process starts on its own, so frames run until the chat port accepts
            // connections before any client joins.
            Assert.True(TestGame.FramesUntil(() => TestGame.Listening(game.chatPort)), "the chat server doesn't listen");
            game.Settings("alice", "Alice");
            game.MasterRoom("alice");
            Assert.True(TestGame.FramesUntil(() => Shows("Alice has connected")));

            game.commands.Run("type " + TestGame.CHAT + "chat input field hello Bob, darn it");
            game.commands.Run("key Return");
            // The name shows in orange and the text in white, with "darn" already masked to four
            // asterisks.
            Assert.True(TestGame.FramesUntil(() => Shows("<color=\"orange\">Alice</color>  <color=\"white\">hello Bob, **** it</color>")));

            bob = TestGame.Host(bobOut, "client", "-settingsDir", game.Settings("bob", "Bob"));
            // The whole script is written at once and input closed: the second client waits, opens
            // General, types, clicks send, waits again and quits, and its quitting gives the
            // disconnect line awaited next.
            bob.StandardInput.Write("wait 2\nshow " + TestGame.CHAT + "General\ntype " + TestGame.CHAT
                + "chat input field hi Alice\nclick " + TestGame.CHAT + "send button\nwait 1\nquit\n");
            bob.StandardInput.Close();
            // The failure message carries this room's lines and the second program's output, the
            // only record of what that program saw.
            Assert.True(TestGame.FramesUntil(() => Shows("Bob has disconnected")), string.Join("\n", Lines()) + "\n" + bobOut);
            Assert.True(bob.WaitForExit(20000));

            string[] alice = Lines();
            Assert.Contains(alice, line => line.Contains("Bob has connected"));
            Assert.Contains(alice, line => line.Contains("<color=\"orange\">Bob</color>  <color=\"white\">hi Alice</color>"));
            // The second client's output must hold the line sent before it joined as well as its
            // own connect line.
            string bobScreen = bobOut.ToString();
            Assert.Contains("Alice has connected", bobScreen);
            Assert.Contains("hello Bob, **** it", bobScreen);
            Assert.Contains("Bob has connected", bobScreen);
        }
        finally
        {
            if (bob != null && !bob.HasExited) bob.Kill();
            server.Kill();
            server.WaitForExit();
            if (!customExisted && Directory.Exists(Path.Combine(AppContext.BaseDirectory, "Custom")))
                Directory.Delete(Path.Combine(AppContext.BaseDirectory, "Custom"), true);
        }
    }

    // With string messages set for the server and the client, a line goes round as well.
    [Fact]
    public void StringMessagesCarryALineToo()
    {
        // Both settings files are loaded, changed and saved before either side starts, so the
        // server process and the master room read stringMessages as true from the outset.
        string serverDir = game.Settings("server"), aliceDir = game.Settings("alice", "Alice");
        var serverSettings = new ServerSettings().Load(Path.Combine(serverDir, ServerSettings.FILE_NAME));
        serverSettings.stringMessages = true;
        serverSettings.Save(Path.Combine(serverDir, ServerSettings.FILE_NAME));
        var clientSettings = new ClientSettings().Load(Path.Combine(aliceDir, ClientSettings.FILE_NAME));
        clientSettings.stringMessages = true;
        clientSettings.Save(Path.Combine(aliceDir, ClientSettings.FILE_NAME));
        var serverOut = new StringBuilder();
        Process server = TestGame.Host(serverOut, "server", "-settingsDir", serverDir);
        try
        {
            Assert.True(TestGame.FramesUntil(() => TestGame.Listening(game.chatPort)), "the chat server doesn't listen");
            game.MasterRoom("alice");
            game.commands.Run("type " + TestGame.CHAT + "chat input field hello");
            game.commands.Run("key Return");
            Assert.True(TestGame.FramesUntil(() => Shows("<color=\"white\">hello</color>")), string.Join("\n", Lines()) + "\n" + serverOut);
        }
        finally
        {
            server.Kill();
            server.WaitForExit();
        }
    }

    // The chat server in this process: a client that has sent part of a message's length holds the server up no
    // more than one that has sent nothing, and one that goes partway through a message is let go.
    [Fact]
    public void AClientPartwayThroughAMessageHoldsNothingUp()
    {
        game.Settings("server");
        // Pointing dataPath at the server folder's host_Data lets the Server scene loaded here
        // read the settings written for "server".
        Application.dataPath = Path.Combine(game.root, "server", "host_Data");
        Scenes.Register();
        SceneManager.LoadScene("Server");
        PlayerLoop.Frame(0.02f);
        var chat = GameObject.Find("Servers").GetComponent<TyrantChatServer>();
        using (var slow = new TcpClient("127.0.0.1", game.chatPort))
        {
            // Only two of the four length bytes are sent; the other two follow after two seconds
            // from a background task.
            slow.GetStream().Write(new byte[] { 100, 0 }, 0, 2);
            Task rest = Task.Delay(2000).ContinueWith(_ => slow.GetStream().Write(new byte[] { 0, 0 }, 0, 2));
            var clock = Stopwatch.StartNew();
            Assert.True(TestGame.FramesUntil(() => chat.clients.Count == 1));
            PlayerLoop.Frame(0.02f);
            // Had the server blocked on the half-sent length, accepting and the extra frame would
            // take near the two-second delay; under a second shows it went on polling.
            Assert.True(clock.ElapsedMilliseconds < 1000, "the server waits for the rest of a length");
            // Waiting for the rest first completes the slow client's length, so it is the one
            // client expected to remain at the end.
            rest.Wait();
            using (var gone = new TcpClient("127.0.0.1", game.chatPort))
            {
                // A length of 100 with only 10 bytes after it; leaving the using block disposes
                // the socket with the message unfinished.
                gone.GetStream().Write(BitConverter.GetBytes(100), 0, 4);
                gone.GetStream().Write(new byte[10], 0, 10);
                Assert.True(TestGame.FramesUntil(() => chat.clients.Count == 2));
            }
            // The count falling back to one means the server dropped the unfinished client and
            // kept the slow one.
            Assert.True(TestGame.FramesUntil(() => chat.clients.Count == 1), "the client that went is kept");
        }
    }
}
