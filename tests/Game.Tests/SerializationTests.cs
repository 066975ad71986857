using System.Linq;
using Xunit;

public class SerializationTests
{
    // What the matchmaking server sends: a message whose contents hold games, each with settings and ignored
    // runtime fields; the counter is stamped after the XML was made for the log, as the server does.
    [Fact]
    public void AMessageRoundTripsWithNestedContentsButNotItsIgnoredFields()
    {
        var gs = new GameSettings();
        gs.gameName = "Bob's game";
        var games = new LobbyGamesContainer();
        games.lobbyGameList.Add(new LobbyGame(27111, gs, null, null));
        var line = new ChatMessage();
        line.name = "Alice";
        line.message = "a <b> & \"c\"\nd";
        var message = new LobbyMessage();
        message.networkingFunction = NetworkingConstants.NETWORK_FUNCTIONS.SEND_LOBBY_GAMES;
        message.contents = games;
        message.contents2 = new ChatMessages(line);
        message.ToXML();
        message.serverMessageCounter = 9;

        var copy = (LobbyMessage)new LobbyMessage().LoadFromByteArray(message.ToByteArray());

        Assert.Equal(9, copy.serverMessageCounter);
        Assert.Equal(NetworkingConstants.NETWORK_FUNCTIONS.SEND_LOBBY_GAMES, copy.networkingFunction);
        Assert.Null(copy.secret);
        LobbyGame game = ((LobbyGamesContainer)copy.contents).lobbyGameList.Single();
        Assert.Equal(27111, game.port);
        Assert.Equal("Bob's game", game.gs.gameName);
        Assert.Null(game.gridData);
        Assert.Null(game.secret);
        Assert.Null(game.hostId);
        Assert.False(game.pending);
        Assert.NotNull(games.lobbyGameList[0].secret);
        ChatMessage copiedLine = ((ChatMessages)copy.contents2).chatMessageList.Single();
        Assert.Equal("Alice", copiedLine.name);
        Assert.Equal("a <b> & \"c\"\nd", copiedLine.message);
    }
}
