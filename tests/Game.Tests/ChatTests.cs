using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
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
        bool customExisted = Directory.Exists(Path.Combine(AppContext.BaseDirectory, "Custom"));
        try
        {
            Assert.True(TestGame.FramesUntil(() => TestGame.Listening(game.chatPort)), "the chat server doesn't listen");
            game.Settings("alice", "Alice");
            game.MasterRoom("alice");
            Assert.True(TestGame.FramesUntil(() => Shows("Alice has connected")));

            game.commands.Run("type " + TestGame.CHAT + "chat input field hello Bob, darn it");
            game.commands.Run("key Return");
            Assert.True(TestGame.FramesUntil(() => Shows("<color=\"orange\">Alice</color>  <color=\"white\">hello Bob, **** it</color>")));

            bob = TestGame.Host(bobOut, "client", "-settingsDir", game.Settings("bob", "Bob"));
            bob.StandardInput.Write("wait 2\nshow " + TestGame.CHAT + "General\ntype " + TestGame.CHAT
                + "chat input field hi Alice\nclick " + TestGame.CHAT + "send button\nwait 1\nquit\n");
            bob.StandardInput.Close();
            Assert.True(TestGame.FramesUntil(() => Shows("Bob has disconnected")), string.Join("\n", Lines()) + "\n" + bobOut);
            Assert.True(bob.WaitForExit(20000));

            string[] alice = Lines();
            Assert.Contains(alice, line => line.Contains("Bob has connected"));
            Assert.Contains(alice, line => line.Contains("<color=\"orange\">Bob</color>  <color=\"white\">hi Alice</color>"));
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
}
