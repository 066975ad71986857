/*
 * Lets the lobby host add, remove and retune AI players through chat commands or direct calls, and
 * keeps every bot it seats in its own list. Command parses the chat words, chooses target teams
 * with PickTeam and seats bots through Add. Add creates a lobby player, moves it to the team and
 * gives it units with PickUnits. A team holds at most 4 units, and RoomFor, PickUnits and Refresh
 * all measure against that cap and settings.unitsPerPlayer. Results come back two ways: lines
 * appended to the caller's announcements list for everyone, and a reply string for the asker
 * alone, null when there is nothing to say.
 */
using System;
using System.Collections.Generic;
using System.Linq;

// The host's helpers for filling a game lobby with AI players.
public class LobbyBots
{
    /// <summary>
    /// Sent back as the reply to "/bot help", and appended to the reply when a team word isn't
    /// recognised.
    /// </summary>
    public const string HELP = "/bot [team|ally|enemy] [count] [easy|normal|hard] adds bots (default: one normal bot on an enemy team). /bot fill [easy|normal|hard] fills the enemy teams. /kickbot [name|all] removes one (the last added) or all.";

    /// <summary>
    /// Sixteen names a bot can get as "Bot &lt;name&gt;"; NextName draws only from those no tracked
    /// bot holds.
    /// </summary>
    private static readonly string[] NAMES = {
        "Ada", "Basil", "Cato", "Dido", "Ezra", "Fenna", "Gus", "Hester",
        "Ike", "Juno", "Kit", "Lark", "Moss", "Nell", "Otto", "Pip",
    };

    private readonly GameLobbyXML lobby;
    /// <summary>
    /// Holds only the bots this instance seated, in the order they were added; Kick with no name
    /// removes the last one.
    /// </summary>
    private readonly List<LobbyPlayer> bots = new List<LobbyPlayer>();
    /// <summary>
    /// Seeded in the constructor, so the same seed and the same sequence of calls give the same bot
    /// names, classes and genders.
    /// </summary>
    private readonly System.Random random;

    public LobbyBots(GameLobbyXML lobby, int seed)
    {
        this.lobby = lobby;
        this.random = new System.Random(seed);
    }

    public IEnumerable<LobbyPlayer> Bots
    {
        get { return this.bots; }
    }

    /// <summary>
    /// Matches on the first word without regard to case, so "/BOT fill" counts; empty or blank chat
    /// yields "" and is not a command.
    /// </summary>
    public static bool IsCommand(string chat)
    {
        var word = FirstWord(chat);
        return word == "/bot" || word == "/bots" || word == "/kickbot";
    }

    private static string FirstWord(string chat)
    {
        if (string.IsNullOrWhiteSpace(chat))
        {
            return "";
        }
        // Splitting with a null separator splits on any whitespace.
        return chat.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries)[0].ToLowerInvariant();
    }

    // parses a chat command; announcements are what to broadcast on
    // success, the reply is said to the asker alone
    public void Command(string chat, TeamUtility.TeamType hostTeam, GameSettings settings,
        List<string> announcements, out string reply)
    {
        reply = null;
        // Everything is lowercased here, so Kick and PickTeam compare against lowercased names.
        // The chat must hold at least one word, as IsCommand checks, or words[0] throws.
        var words = chat.Trim().ToLowerInvariant().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);

        if (words[0] == "/kickbot")
        {
            reply = Kick(words.Length > 1 ? words[1] : null, announcements);
            return;
        }

        if (words.Length > 1 && words[1] == "help")
        {
            reply = HELP;
            return;
        }

        // Difficulty words may stand anywhere after the command and are pulled out first, the last
        // one winning, so "/bot normal 2 easy" adds two easy bots.
        var difficulty = BotDifficulty.NORMAL;
        var rest = new List<string>();
        for (var i = 1; i < words.Length; i++)
        {
            BotDifficulty wordDifficulty;
            if (TryParseDifficulty(words[i], out wordDifficulty))
            {
                difficulty = wordDifficulty;
            }
            else
            {
                rest.Add(words[i]);
            }
        }
        // The rebuilt array keeps the command word at index 0, so "fill", team and count words are
        // read as if no difficulty had been typed.
        words = new[] { words[0] }.Concat(rest).ToArray();

        if (words.Length > 1 && words[1] == "fill")
        {
            var filled = 0;
            // Iterates a copy of the team list because bots are seated through the lobby while the
            // loop runs. Each enemy team is filled until RoomFor reaches 0 or Add fails, for
            // instance when the whole game is full.
            foreach (var team in new List<LobbyTeam>(this.lobby.activePlayableTeams))
            {
                if (team.teamType == hostTeam)
                {
                    continue;
                }
                while (this.RoomFor(team, settings) > 0 && Add(team, settings, difficulty, announcements, out reply))
                {
                    filled++;
                }
            }
            // Seating any bot counts as success and clears the reply, even if a later Add failed.
            // With none seated, Add's failure reason is kept; with no reason, the teams were
            // already full.
            if (filled > 0)
            {
                reply = null;
            }
            else if (reply == null)
            {
                reply = "The enemy teams are already full.";
            }
            return;
        }

        // A number sets the count, clamped to 1..16, so "/bot 0" adds one bot and "/bot 40" adds
        // sixteen. Any other word becomes the team choice, and the last such word wins.
        var where = "enemy";
        var count = 1;
        for (var i = 1; i < words.Length; i++)
        {
            int number;
            if (int.TryParse(words[i], out number))
            {
                count = Math.Max(1, Math.Min(number, 16));
            }
            else
            {
                where = words[i];
            }
        }

        // The team is picked again for every bot, so "enemy" spreads bots over the least filled
        // enemy teams. On the first failure the loop stops with that reason, and bots already
        // seated stay.
        for (var i = 0; i < count; i++)
        {
            var team = this.PickTeam(where, hostTeam, settings, out reply);
            if (team == null || !Add(team, settings, difficulty, announcements, out reply))
            {
                return;
            }
        }
    }

    /// <summary>
    /// Maps the where word to a team with room, or returns null with a reason in reply. Ally words
    /// need the host to be on a real team. Enemy words pick the non-host team with room and the
    /// fewest units. Any other word must equal a playable team type's lowercased name.
    /// </summary>
    private LobbyTeam PickTeam(string where, TeamUtility.TeamType hostTeam, GameSettings settings,
        out string reply)
    {
        reply = null;
        if (where == "ally" || where == "mine" || where == "team")
        {
            if (hostTeam == TeamUtility.TeamType.None || hostTeam == TeamUtility.TeamType.Spectator)
            {
                reply = "Join a team first, then add allies.";
                return null;
            }
            var team = this.lobby.allTeamsMap[hostTeam];
            if (this.RoomFor(team, settings) <= 0)
            {
                reply = "Your team is full.";
                return null;
            }
            return team;
        }

        if (where == "enemy" || where == "enemies" || where == "foe")
        {
            LobbyTeam best = null;
            foreach (var team in this.lobby.activePlayableTeams)
            {
                if (team.teamType == hostTeam || this.RoomFor(team, settings) <= 0)
                {
                    continue;
                }
                // Strict less-than keeps the team seen first when two have equal unit counts.
                if (best == null || this.lobby.GetTotalUnitsForTeam(team.teamType) < this.lobby.GetTotalUnitsForTeam(best.teamType))
                {
                    best = team;
                }
            }
            if (best == null)
            {
                reply = "The enemy teams are full.";
            }
            return best;
        }

        foreach (var team in this.lobby.activePlayableTeams)
        {
            if (team.teamType.ToString().ToLowerInvariant() == where)
            {
                if (this.RoomFor(team, settings) <= 0)
                {
                    reply = team.teamType + " team is full.";
                    return null;
                }
                return team;
            }
        }

        reply = "No " + where.ToUpperInvariant() + " team in this game. " + HELP;
        return null;
    }

    /// <summary>
    /// Gives the seats a bot could still fill: the smaller of unitsPerPlayer and what is left of
    /// the team's 4-unit cap. With unitsPerPlayer 2 and 3 units on the team this is min(2, 1) = 1;
    /// at 4 units it is 0, and above 4 it goes negative, which callers treat like 0.
    /// </summary>
    private int RoomFor(LobbyTeam team, GameSettings settings)
    {
        return Math.Min(settings.unitsPerPlayer, 4
            - this.lobby.GetTotalUnitsForTeam(team.teamType));
    }

    /// <summary>
    /// Compares each BotDifficulty name lowercased, so "normal" matches NORMAL. With no match,
    /// result is NORMAL and false tells Command to keep the word.
    /// </summary>
    private static bool TryParseDifficulty(string word, out BotDifficulty result)
    {
        foreach (BotDifficulty difficulty in Enum.GetValues(typeof(BotDifficulty)))
        {
            if (difficulty.ToString().ToLowerInvariant() == word)
            {
                result = difficulty;
                return true;
            }
        }
        result = BotDifficulty.NORMAL;
        return false;
    }

    // adds one bot to the specified team
    public bool AddTo(TeamUtility.TeamType teamType, BotDifficulty difficulty,
        GameSettings settings, List<string> announcements, out string reply)
    {
        // Unlike PickTeam, this checks both that the team exists and that it is playable.
        LobbyTeam team;
        if (!this.lobby.allTeamsMap.TryGetValue(teamType, out team)
            || !this.lobby.activePlayableTeams.Contains(team))
        {
            reply = "There's no " + teamType + " team in this game.";
            return false;
        }
        if (this.RoomFor(team, settings) <= 0)
        {
            reply = team.teamType + " team is full.";
            return false;
        }
        return Add(team, settings, difficulty, announcements, out reply);
    }

    // drops a bot's seat
    public bool RemoveBot(int playerId, List<string> announcements)
    {
        // Only bots tracked here are found; a human player's id returns false and leaves the lobby
        // untouched.
        var bot = this.bots.Find(each => each.playerId == playerId);
        if (bot == null)
        {
            return false;
        }
        this.Remove(bot);
        announcements.Add(bot.playerName + " (bot) left.");
        return true;
    }

    // reassigns a running bot's difficulty mid-lobby
    public bool SetDifficulty(int playerId, BotDifficulty difficulty, List<string> announcements)
    {
        var bot = this.bots.Find(each => each.playerId == playerId);
        // Setting the difficulty a bot already has returns false and adds no announcement.
        if (bot == null || bot.botDifficulty == difficulty)
        {
            return false;
        }
        bot.botDifficulty = difficulty;
        announcements.Add(bot.playerName + " (bot) is now "
            + DifficultyName(difficulty) + ".");
        return true;
    }

    public static string DifficultyName(BotDifficulty difficulty)
    {
        // Lowercases the enum name and capitalises its first letter, so NORMAL gives "Normal".
        var word = difficulty.ToString().ToLowerInvariant();
        return char.ToUpperInvariant(word[0]) + word.Substring(1);
    }

    private bool Add(LobbyTeam team, GameSettings settings, BotDifficulty difficulty,
        List<string> announcements, out string reply)
    {
        reply = null;
        // Checks both the configured player count and the lobby's pool of free ids; if either runs
        // out, this fails before anything is created.
        if (this.lobby.playerMap.Count >= settings.players || this.lobby.availablePlayerIds.Count == 0)
        {
            reply = "The game is full.";
            return false;
        }
        // The bot's TyrantServerClient is built with null. Its name is set before
        // AddPlayerToLobby, and its playerId after, from the id the lobby returns.
        var client = new TyrantServerClient(null);
        client.clientName = this.NextName();
        var playerId = this.lobby.AddPlayerToLobby(client);
        client.playerId = playerId;

        // The new lobby player is flagged as a bot and tracked before the team move, so Remove can
        // undo the seat below.
        var bot = this.lobby.playerMap[playerId];
        bot.isBot = true;
        bot.botDifficulty = difficulty;
        this.bots.Add(bot);
        this.lobby.ForceMovePlayer(playerId, team.teamType);

        // A bot that got no unit is removed at once rather than left on the team empty-handed.
        this.PickUnits(bot, team, settings);
        if (bot.lobbyUnits.Count == 0)
        {
            this.Remove(bot);
            reply = team.teamType + " team has no class left that a bot could play.";
            return false;
        }

        announcements.Add(bot.playerName + " (" + DifficultyName(difficulty) + " bot) joined "
            + team.teamType + " team.");
        return true;
    }

    private string NextName()
    {
        // Names held by tracked bots are skipped; a name freed by a kick becomes available again.
        var free = new List<string>();
        foreach (var name in NAMES)
        {
            var taken = this.bots.Exists(bot => bot.playerName == "Bot " + name);
            if (!taken)
            {
                free.Add(name);
            }
        }
        if (free.Count == 0)
        {
            // With all 16 names in use the name is numbered from the bot count, so 16 bots give
            // "Bot 17".
            return "Bot " + (this.bots.Count + 1);
        }
        return "Bot " + free[this.random.Next(free.Count)];
    }

    /// <summary>
    /// Unreadies the bot, then each pass adds one random allowed class with a random gender. It
    /// stops when the bot has unitsPerPlayer units, the team has 4 units, unit ids run out or no
    /// class is allowed. The allowed list is rebuilt each pass as the team's units change. The bot
    /// ends up ready even with no units, so callers check lobbyUnits.Count.
    /// </summary>
    private void PickUnits(LobbyPlayer bot, LobbyTeam team, GameSettings settings)
    {
        this.lobby.SetReadyPlayer(bot.playerId, false);
        var jobs = settings.jobsMeta.GetPlayableJobs();
        while (bot.lobbyUnits.Count < settings.unitsPerPlayer
            && this.lobby.GetTotalUnitsForTeam(team.teamType) < 4
            && this.lobby.availableUnitIds.Count > 0)
        {
            var allowed = jobs.FindAll(job => Allowed(team, job, settings));
            if (allowed.Count == 0)
            {
                break;
            }
            var job = allowed[this.random.Next(allowed.Count)];
            var gender = this.random.Next(2) == 0 ? GenderUtility.GenderEnum.Male : GenderUtility.GenderEnum.Female;
            this.lobby.AddUnit(bot.playerId, job, gender);
        }
        this.lobby.SetReadyPlayer(bot.playerId, true);
    }

    /// <summary>
    /// Checks every unit of every player on the team, ready or not. With classUnique or
    /// archetypeUnique, a job already on the team is refused; with archetypeUnique, any job sharing
    /// its archetype is refused too. Units whose job has no jobMap entry are skipped in the
    /// archetype test.
    /// </summary>
    private static bool Allowed(LobbyTeam team, JobUtility.JobEnum job, GameSettings settings)
    {
        var meta = settings.jobsMeta.jobMap[job];
        foreach (var player in team.teamPlayers)
        {
            foreach (var unit in player.lobbyUnits)
            {
                if (settings.classUnique || settings.archetypeUnique)
                {
                    if (unit.job == job)
                    {
                        return false;
                    }
                }
                UnitMeta other;
                if (settings.archetypeUnique
                    && settings.jobsMeta.jobMap.TryGetValue(unit.job, out other)
                    && other.archetype == meta.archetype)
                {
                    return false;
                }
            }
        }
        return true;
    }

    // which: null removes the last added, "all" every bot, otherwise a
    // bot's name
    private string Kick(string which, List<string> announcements)
    {
        // Returns the text for the asker, or null when bots were removed and the announcements
        // report it.
        if (this.bots.Count == 0)
        {
            return "There are no bots to remove.";
        }
        var targets = new List<LobbyPlayer>();
        if (which == "all")
        {
            // Targets go into a separate list first because Remove takes each one out of
            // this.bots.
            targets.AddRange(this.bots);
        }
        else if (which == null)
        {
            targets.Add(this.bots[this.bots.Count - 1]);
        }
        else
        {
            // which is already lowercased by Command, so "ada" finds "Bot Ada" and "17" finds "Bot
            // 17"; only the first word after the command is read.
            var named = this.bots.Find(bot => bot.playerName.ToLowerInvariant() == which
                || bot.playerName.ToLowerInvariant() == ("bot " + which));
            if (named == null)
            {
                return "No bot called " + which + ".";
            }
            targets.Add(named);
        }

        foreach (var bot in targets)
        {
            this.Remove(bot);
            announcements.Add(bot.playerName + " (bot) left.");
        }
        return null;
    }

    private void Remove(LobbyPlayer bot)
    {
        this.bots.Remove(bot);
        // The bot's unit ids go back to the free pool as the player is removed from the lobby.
        this.lobby.RemovePlayerFromLobby(bot.tsc);
    }

    // drops bots without a playable team and re-fills those left short
    // of units; spectating bots are left alone; returns whether anything
    // changed
    public bool Refresh(GameSettings settings, List<string> announcements)
    {
        var changed = false;
        // Works on a copy because Remove changes this.bots during the loop.
        foreach (var bot in new List<LobbyPlayer>(this.bots))
        {
            var team = this.lobby.GetLobbyTeamFromPlayerId(bot.playerId);
            if (team != null && team.teamType == TeamUtility.TeamType.Spectator)
            {
                continue;
            }
            // A bot whose team is gone or no longer among the playable teams is removed.
            if (team == null || !this.lobby.activePlayableTeams.Contains(team))
            {
                this.Remove(bot);
                announcements.Add(bot.playerName + " (bot) left: it has no team.");
                changed = true;
                continue;
            }
            // Gives the units the bot may hold: its own plus the team's free room, capped at
            // unitsPerPlayer. With unitsPerPlayer 3, 1 own unit and 4 on the team, min(3, 1) = 1,
            // so nothing is added; with 2 on the team, min(3, 3) = 3, so two more are picked.
            var wanted = Math.Min(settings.unitsPerPlayer, bot.lobbyUnits.Count + 4
                - this.lobby.GetTotalUnitsForTeam(team.teamType));
            if (bot.lobbyUnits.Count < wanted || !bot.isReady)
            {
                var before = bot.lobbyUnits.Count;
                var wasReady = bot.isReady;
                this.PickUnits(bot, team, settings);
                // PickUnits always unreadies and then readies again, so only a real change in unit
                // count or readiness marks the lobby as changed.
                changed |= bot.lobbyUnits.Count != before || bot.isReady != wasReady;
                if (bot.lobbyUnits.Count == 0)
                {
                    this.Remove(bot);
                    announcements.Add(bot.playerName + " (bot) left: " + team.teamType + " team has no class left for it.");
                    changed = true;
                }
            }
        }
        return changed;
    }
}
