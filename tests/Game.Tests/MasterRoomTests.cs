/*
 * UI tests for the main room drive a TestGame, which xUnit disposes after each test, through typed
 * commands and PlayerLoop advances. They check the first-run name popup, which saves only a valid
 * name, and the options menu, which Escape toggles and which saves a masked name as it is typed.
 * Each check follows a PlayerLoop advance, so the UI has updated before it is read.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[Collection("player loop")]
public class MasterRoomTests : IDisposable
{
    const string NAME_FIELD = TestGame.POPUP + "name input field";
    const string LEFT_BUTTONS = "main canvas/main panel/left panel/left button panel/";
    readonly TestGame game = new TestGame();

    /// <summary>
    /// Disposes the per-test TestGame when xUnit finishes each test.
    /// </summary>
    public void Dispose() { game.Dispose(); }

    static string TextAt(string path) { return GameObject.Find(path).GetComponent<Text>().text; }

    [Fact]
    public void TheFirstRunAsksForANameKeepsItAndSkipsThePopupNextTime()
    {
        // Settings returns the settings directory, which is used to read the saved file back.
        string settings = game.Settings("player");
        game.MasterRoom("player");
        PlayerLoop.Advance(0.5f);
        Assert.NotNull(GameObject.Find(NAME_FIELD));

        game.commands.Run("type " + NAME_FIELD + " Jo");
        game.commands.Run("click " + TestGame.POPUP + "ok button");
        PlayerLoop.Advance(0.5f);
        Assert.NotNull(GameObject.Find(NAME_FIELD));
        Assert.Equal("Please enter at least 3 characters.", TextAt(TestGame.POPUP + "validation text"));
        // "Jo" has fewer than three characters, so the popup stays and the settings remain
        // uninitialized.
        Assert.False(new UserSettings().Load(Path.Combine(settings, UserSettings.FILE_NAME)).isInitialized);

        game.commands.Run("type " + NAME_FIELD + " Joanna");
        // Return submits the name just as the OK button does.
        game.commands.Run("key Return");
        PlayerLoop.Advance(0.5f);
        Assert.Null(GameObject.Find(NAME_FIELD));
        Assert.Equal("Hi, Joanna", TextAt(LEFT_BUTTONS + "player name text"));
        UserSettings saved = new UserSettings().Load(Path.Combine(settings, UserSettings.FILE_NAME));
        Assert.True(saved.isInitialized);
        Assert.Equal("Joanna", saved.playerName);

        // Opening the room again with the same settings finds the saved name, so no popup is
        // shown.
        game.MasterRoom("player");
        PlayerLoop.Advance(0.5f);
        Assert.Null(GameObject.Find(NAME_FIELD));
        Assert.Equal("Hi, Joanna", TextAt(LEFT_BUTTONS + "player name text"));
    }

    [Fact]
    public void EscapeOpensAndClosesTheOptionsWhichSaveTheNameAndExitQuits()
    {
        // A name given here means the first-run popup never appears.
        string settings = game.Settings("player", "Joanna");
        game.MasterRoom("player");
        const string OPTIONS = "popup holder/options canvas/popup panel/";
        Assert.Equal("Version: " + Application.version, TextAt(LEFT_BUTTONS + "version text"));

        game.commands.Run("key Escape");
        PlayerLoop.Advance(0.3f);
        Assert.True(OptionsMenu.TakesEscape);
        game.commands.Run("type " + OPTIONS + "name input field Jo darn");
        // A typed name is shown and saved at once, masked as "Jo ****".
        Assert.Equal("Hi, Jo ****", TextAt(LEFT_BUTTONS + "player name text"));
        Assert.Equal("Jo ****", new UserSettings().Load(Path.Combine(settings, UserSettings.FILE_NAME)).playerName);

        game.commands.Run("key Escape");
        // The menu gets a longer advance before it counts as closed.
        PlayerLoop.Advance(1f);
        Assert.False(OptionsMenu.TakesEscape);
        Assert.Null(GameObject.Find(OPTIONS + "name input field"));

        MainLobbyManager.ShowErrorCanvas("Something went wrong.");
        PlayerLoop.Advance(0.3f);
        Assert.Equal("Something went wrong.", TextAt("popup holder/error canvas/popup panel/error message"));

        game.commands.Run("click " + LEFT_BUTTONS + "exit button");
        PlayerLoop.Frame(0.02f);
        // The exit button ends the loop in a single frame.
        Assert.True(PlayerLoop.HasQuit);
    }
}
