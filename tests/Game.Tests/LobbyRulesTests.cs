/*
 * These tests drive one GameLobbyXML directly, as its server side, with one GameSettings that
 * every unit request reads. The constructor builds two active teams and a small job catalogue, and
 * xUnit runs it again for each test. Player puts a connectionless client on a team, and Add asks
 * for a male unit under the current settings. Each test changes a setting or a player's state,
 * then checks which requests the lobby allows: unit caps, class and archetype uniqueness, locks
 * and readiness, the unit id pool, the start check, masking, and the order of inactive teams.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

// The lobby's rules (GameLobbyXML) as the lobby server applies them to its players' requests.
public class LobbyRulesTests
{
    /// <summary>
    /// Short aliases so the assertions read as rules; every unit these tests request is MALE.
    /// </summary>
    const JobUtility.JobEnum BRAWLER = JobUtility.JobEnum.Brawler;
    const JobUtility.JobEnum SPATULAMANCER = JobUtility.JobEnum.Spatulamancer;
    const GenderUtility.GenderEnum MALE = GenderUtility.GenderEnum.MALE;

    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets a fresh lobby and fresh
    /// settings.
    /// </summary>
    readonly GameLobbyXML lobby = new GameLobbyXML();
    readonly GameSettings settings = new GameSettings();

    public LobbyRulesTests()
    {
        // Team(0) and Team(1) index activePlayableTeams, so the two AddRandomTeam calls that
        // follow are what give both indices a team.
        lobby.ServerInit();
        lobby.AddRandomTeam();
        lobby.AddRandomTeam();
        // Two jobs of one archetype.
        settings.jobsMeta = new JobsMeta();
        foreach (var job in new[] { JobUtility.JobEnum.Random, BRAWLER, SPATULAMANCER })
            settings.jobsMeta.jobs.Add(new UnitMeta { job = job });
        settings.jobsMeta.PostLoadInit();
    }

    /// <summary>
    /// Gives the team type of the active team at that index, which is only 0 or 1 here.
    /// </summary>
    TeamUtility.TeamType Team(int index) { return lobby.activePlayableTeams[index].teamType; }

    /// <summary>
    /// Uses ForceMovePlayer, which still moves a player onto a locked team (see the locks test), so
    /// setup does not depend on lock state.
    /// </summary>
    int Player(string name, TeamUtility.TeamType team)
    {
        int id = lobby.AddPlayerToLobby(new TyrantServerClient(null) { clientName = name });
        lobby.ForceMovePlayer(id, team);
        return id;
    }

    /// <summary>
    /// Reads the shared settings on every call, so a field changed partway through a test applies
    /// to the next request.
    /// </summary>
    bool Add(int player, JobUtility.JobEnum job) { return lobby.AddUnitIfAllowed(player, job, MALE, settings); }

    [Fact]
    public void UnitsAreCappedPerPlayerAndAtFourATeam()
    {
        // With the default settings Ann gets two units and her third is refused, so the default
        // per-player cap works out to two.
        int ann = Player("Ann", Team(0)), ben = Player("Ben", Team(0));
        Assert.True(Add(ann, BRAWLER) && Add(ann, BRAWLER));
        Assert.False(Add(ann, SPATULAMANCER));
        settings.unitsPerPlayer = 4;
        Assert.True(Add(ann, BRAWLER) && Add(ann, BRAWLER));
        // Ann's four units fill the team, so Ben's first unit is refused even though he has none.
        Assert.False(Add(ben, BRAWLER));
        // Cid starts off any team, and even a forced move into the team that holds four units is
        // refused.
        Assert.False(lobby.ForceMovePlayer(Player("Cid", TeamUtility.TeamType.None), Team(0)));
        Assert.Equal(4, lobby.GetTotalUnitsForTeam(Team(0)));
    }

    [Fact]
    public void ClassesAndArchetypesAreUniqueAgainstTheReadyPlayersOfTheTeam()
    {
        // Ann and Ben share Team(0), and Cid is on Team(1).
        int ann = Player("Ann", Team(0)), ben = Player("Ben", Team(0)), cid = Player("Cid", Team(1));
        settings.classUnique = true;
        Assert.True(Add(ann, BRAWLER));
        // A player's own units count, so a second Brawler of Ann's is refused at once.
        Assert.False(Add(ann, BRAWLER));
        // Ann is not ready yet, so her Brawler does not block Ben's.
        Assert.True(Add(ben, BRAWLER));
        // Removes Ben's Brawler so the next refusal comes only from Ann being ready.
        lobby.RemoveUnit(ben, lobby.playerMap[ben].lobbyUnits[0].unitId);
        lobby.SetReadyPlayer(ann, true);
        Assert.False(Add(ben, BRAWLER));
        // Uniqueness covers only the team, so Cid on the other team may still pick a Brawler.
        Assert.True(Add(cid, BRAWLER));
        // Random is still allowed for Ben although Ann's Brawler blocks him.
        Assert.True(Add(ben, JobUtility.JobEnum.Random));
        settings.classUnique = false;
        settings.archetypeUnique = true;
        // Spatulamancer shares Brawler's archetype, which Ann holds, so it is refused while
        // archetypeUnique is set.
        Assert.False(Add(ben, SPATULAMANCER));
        settings.archetypeUnique = false;
        Assert.True(Add(ben, SPATULAMANCER));
    }

    [Fact]
    public void LockedTeamsAndReadyPlayersStayPut()
    {
        int ann = Player("Ann", Team(0));
        Add(ann, BRAWLER);
        lobby.SetTeamLocks(true);
        // Locks stop a normal move to another playable team, but not a move to spectators or a
        // forced move.
        Assert.False(lobby.MovePlayer(ann, Team(1)));
        Assert.True(lobby.MovePlayer(ann, TeamUtility.TeamType.SPECTATOR));
        Assert.True(lobby.ForceMovePlayer(ann, Team(1)));
        lobby.SetTeamLocks(false);

        Add(ann, BRAWLER);
        int unit = lobby.playerMap[ann].lobbyUnits[0].unitId;
        lobby.SetReadyPlayer(ann, true);
        Assert.False(lobby.MovePlayer(ann, Team(0)));
        // While Ann is ready, an add throws a LobbyException instead of returning false.
        Assert.Equal("Add unit failed", Assert.Throws<LobbyException>(() => Add(ann, BRAWLER)).Message);
        lobby.ChangeUnit(ann, unit, SPATULAMANCER, MALE);
        lobby.RemoveUnit(ann, unit);
        // Single also shows that the unit Ann had before her team changes is gone, and that the
        // change and removal made while she was ready did nothing.
        Assert.Equal(BRAWLER, lobby.playerMap[ann].lobbyUnits.Single().job);
        lobby.SetReadyPlayer(ann, false);
        Assert.True(lobby.MovePlayer(ann, Team(0)));
    }

    [Fact]
    public void UnitIdsGoBackWhenAPlayerChangesTeamsOrLeaves()
    {
        // The size of the pool before any unit exists is the baseline for both checks.
        int free = lobby.availableUnitIds.Count;
        int ann = Player("Ann", Team(0));
        Add(ann, BRAWLER);
        Add(ann, BRAWLER);
        Assert.True(lobby.MovePlayer(ann, Team(1)));
        // Moving teams gives both units' ids back to the pool.
        Assert.Equal(free, lobby.availableUnitIds.Count);
        Add(ann, BRAWLER);
        lobby.RemovePlayerFromLobby(lobby.playerMap[ann].tsc);
        // Counting distinct ids checks that every id handed out is back in the pool after the
        // player leaves.
        Assert.Equal(free, lobby.availableUnitIds.Distinct().Count());
    }

    [Fact]
    public void TheStartWaitsForEveryPlayerOnATeamToHaveUnits()
    {
        int ann = Player("Ann", TeamUtility.TeamType.None);
        Player("Spectating Sue", TeamUtility.TeamType.SPECTATOR);
        // Ann belongs to no team, so the start is refused, and Sue, a spectator without units,
        // does not count.
        Assert.False(lobby.CanStartGame());
        lobby.MovePlayer(ann, Team(0));
        Assert.False(lobby.CanStartGame());
        Add(ann, BRAWLER);
        Assert.True(lobby.CanStartGame());
    }

    [Fact]
    public void EachPlayerSeesOnlyHisTeamsPicks()
    {
        int ann = Player("Ann", Team(0)), ben = Player("Ben", Team(1)), sue = Player("Sue", TeamUtility.TeamType.SPECTATOR);
        Add(ann, BRAWLER);
        Add(ben, SPATULAMANCER);
        // A copy of the lobby as Ann sees it, in which other teams' units are masked.
        GameLobbyXML annSees = lobby.MaskedGameLobby(ann);
        Assert.Equal(BRAWLER, annSees.playerMap[ann].lobbyUnits[0].job);
        LobbyUnit hidden = annSees.playerMap[ben].lobbyUnits[0];
        Assert.Equal(JobUtility.JobEnum.None, hidden.job);
        Assert.Equal(GenderUtility.GenderEnum.None, hidden.gender);
        // The masked unit keeps its unitId, while its job and gender become None.
        Assert.Equal(lobby.playerMap[ben].lobbyUnits[0].unitId, hidden.unitId);
        // Masking leaves the server's own lobby unchanged.
        Assert.Equal(SPATULAMANCER, lobby.playerMap[ben].lobbyUnits[0].job);
        GameLobbyXML sueSees = lobby.MaskedGameLobby(sue);
        // A spectator is on no team, so every unit is masked for Sue.
        Assert.All(sueSees.playerMap.Values.SelectMany(player => player.lobbyUnits), each => Assert.Equal(JobUtility.JobEnum.None, each.job));
    }

    [Fact]
    public void EveryInactiveTeamCanComeFirst()
    {
        var first = new HashSet<TeamUtility.TeamType>();
        // If each of the eight teams were equally likely to come first, one team would miss all
        // 300 draws with a chance of (7/8)^300, about e^-40.
        for (int i = 0; i < 300; i++)
        {
            var fresh = new GameLobbyXML();
            fresh.ServerInit();
            first.Add(fresh.inactivePlayableTeams[0].teamType);
        }
        Assert.Equal(8, first.Count);
    }
}
