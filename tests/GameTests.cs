/*
 * Drives a host and up to four player processes of the example through GameProcess to check each
 * stage of the quiz: the title keys, the host's file browser and playlists, creating a game, both
 * lobbies, keep-alives, rounds, and the results screen. Each test types commands the way a person
 * would, waits on the printed screen or log lines, and then asserts on them. CreateGame and Join
 * walk a fresh process from its title to its lobby, and Judge answers for the host once a winner
 * shows. All tests use the loopback address and the host's single port, so they must run one at a
 * time.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

/// <summary>
/// One test a job of the host and the player, each through the example as a person would type.
/// </summary>
public class GameTests
{
    /// <summary>
    /// The address players type to reach the host, and the address the host's lobby is expected to
    /// print as its own.
    /// </summary>
    const string HostIp = "127.0.0.1";

    /// <summary>
    /// Takes the host from its title to the lobby with the songs queued: startAt 60 s, playFor 15 s.
    /// </summary>
    static void CreateGame(GameProcess host, int maxClients, params string[] songs)
    {
        // The songs go into HOME, which is the folder the host's file browser opens in, so each
        // one can be clicked by its bare name.
        foreach (string song in songs)
            GameProcess.Song(host.Home, song);
        host.Send("key Return");
        // Waits for the create scene before sending clicks meant for it.
        host.Screen("scene sv_create_scene");
        foreach (string song in songs)
            host.Send("click files " + song);
        // The two picks are dropdown indices, not seconds: index 1 gives the 60 s start and index
        // 0 gives the 15 s play that the later "from 60" lines and the 14–20 s round check rely
        // on.
        host.Send("type maxClients " + maxClients, "pick startAt 1", "pick playFor 0", "click start");
        host.Screen("scene sv_lobby_scene");
    }

    /// <summary>
    /// Takes a player from its title to the lobby; a null nickname is left as the search screen has it.
    /// </summary>
    static void Join(GameProcess player, string nickname)
    {
        player.Send("key Return");
        player.Screen("scene cl_search_scene");
        // A second game relies on this, since the field still holds the nickname typed for the
        // first game.
        if (nickname != null)
            player.Send("type nickname " + nickname);
        // Reaching the lobby doesn't prove a connection, because a player with no host still shows
        // the lobby.
        player.Send("type ip " + HostIp, "click connect");
        player.Screen("scene cl_lobby_scene");
    }

    /// <summary>
    /// The host takes its judgement once the winner's label has faded in, which takes a second.
    /// </summary>
    static void Judge(GameProcess host, string winner, string answer)
    {
        host.Screen("winner: " + winner);
        // Two seconds is past the one-second fade, so the click lands on a live button.
        Thread.Sleep(2000);
        host.Send("click " + answer);
    }

    /// <summary>
    /// Takes the entries of one printed list, in order. For example, "  files: songs" gives
    /// "songs", while an empty row "  files: " is skipped.
    /// </summary>
    static string[] Rows(string screen, string list)
    {
        string prefix = "  " + list + ": ";
        return screen.Split('\n').Where(line => line.StartsWith(prefix) && line.Length > prefix.Length)
            .Select(line => line.Substring(prefix.Length)).ToArray();
    }

    /// <summary>
    /// The seconds that the host's results give each buzz of the round on screen.
    /// </summary>
    static double Taken(string screen, string nickname)
    {
        // Reads the time after "nickname --- ", so "Alice --- 1.52" gives 1.52. If the nickname is
        // missing, the group is empty and double.Parse throws.
        return double.Parse(Regex.Match(screen, nickname + @" --- ([\d.,]+)").Groups[1].Value);
    }

    [Fact]
    public void TitleReturnOpensTheNextScreenAndEscapeQuits()
    {
        // QuitsWithin passes only if the process exits with code 0 inside the limit.
        using (GameProcess host = GameProcess.Host())
        using (GameProcess player = GameProcess.Player())
        {
            host.Send("key Return");
            player.Send("key Return");
            host.Screen("scene sv_create_scene");
            player.Screen("scene cl_search_scene");
            host.Send("key Escape");
            player.Send("key Escape");
            Assert.True(host.QuitsWithin(10));
            Assert.True(player.QuitsWithin(10));
        }
    }

    [Fact]
    public void FileBrowserListsFoldersFirstWithoutHiddenOnesAndMovesInAndUp()
    {
        using (GameProcess host = GameProcess.Host())
        {
            // The hidden folder and the dot-file must not be listed. The folder must come before
            // a.wav, even though both sit in HOME.
            Directory.CreateDirectory(Path.Combine(host.Home, "songs"));
            Directory.CreateDirectory(Path.Combine(host.Home, ".hidden"));
            GameProcess.Song(host.Home, "a.wav");
            GameProcess.Song(host.Home, ".b.wav");
            GameProcess.Song(Path.Combine(host.Home, "songs"), "c.wav");
            host.Send("key Return");
            Assert.Equal(new[] { "songs", "a.wav" }, Rows(host.Screen("scene sv_create_scene"), "files"));
            host.Send("click files songs");
            Assert.Equal(new[] { "c.wav" }, Rows(host.Show(), "files"));
            host.Send("click up");
            Assert.Equal(new[] { "songs", "a.wav" }, Rows(host.Show(), "files"));
        }
    }

    [Fact]
    public void PlaylistQueuesASongOnceDropsItOnClickAndExportsIt()
    {
        using (GameProcess host = GameProcess.Host())
        {
            GameProcess.Song(host.Home, "a.wav");
            string b = GameProcess.Song(host.Home, "b.wav");
            host.Send("key Return");
            host.Screen("scene sv_create_scene");
            // Clicking a.wav a second time leaves the queue unchanged, so a song is queued only
            // once.
            host.Send("click files a.wav", "click files a.wav", "click files b.wav");
            Assert.Equal(new[] { "a.wav", "b.wav" }, Rows(host.Show(), "playlist"));
            // Clicking a queued row removes it. The export then writes the queue to a .pls file,
            // one full path per line.
            host.Send("click playlist a.wav", "click export");
            // Waits until the exported file's name shows in the saved list.
            string screen = host.Screen(".pls");
            Assert.Equal(new[] { "b.wav" }, Rows(screen, "playlist"));
            // Single also checks that the export wrote exactly one file.
            string saved = Directory.GetFiles(host.SavedFolder).Single();
            Assert.Equal(new[] { b }, File.ReadAllLines(saved));
            // "Clear" stays the first row, ahead of the saved files.
            Assert.Equal(new[] { "Clear", Path.GetFileName(saved) }, Rows(screen, "saved"));
        }
    }

    [Fact]
    public void SavedPlaylistsListOnlyWholeOnesAndReplaceTheQueue()
    {
        using (GameProcess host = GameProcess.Host())
        {
            string a = GameProcess.Song(host.Home, "a.wav");
            string b = GameProcess.Song(host.Home, "b.wav");
            GameProcess.Song(host.Home, "c.wav");
            Directory.CreateDirectory(host.SavedFolder);
            // whole.pls names a twice, but the queue later shows a and b once each. broken.pls
            // points at a missing file and notes.txt isn't a .pls, so neither is listed.
            File.WriteAllLines(Path.Combine(host.SavedFolder, "whole.pls"), new[] { a, b, a });
            File.WriteAllLines(Path.Combine(host.SavedFolder, "broken.pls"),
                new[] { a, Path.Combine(host.Home, "gone.wav") });
            File.WriteAllLines(Path.Combine(host.SavedFolder, "notes.txt"), new[] { a });
            host.Send("key Return");
            // The saved list is read when the create scene opens, so the test waits for its row.
            Assert.Equal(new[] { "Clear", "whole.pls" }, Rows(host.Screen("saved: whole.pls"), "saved"));
            // Its songs already queued, or clicked twice in a row, it still replaces the queue.
            host.Send("click files a.wav", "click files c.wav", "click saved whole.pls");
            Assert.Equal(new[] { "a.wav", "b.wav" }, Rows(host.Show(), "playlist"));
            host.Send("click saved whole.pls");
            Assert.Equal(new[] { "a.wav", "b.wav" }, Rows(host.Show(), "playlist"));
            // The "Clear" row empties the queue.
            host.Send("click saved Clear");
            Assert.Empty(Rows(host.Show(), "playlist"));
        }
    }

    [Fact]
    public void CreateRefusesABlankLowOrWrongCountAndAnEmptyPlaylist()
    {
        using (GameProcess host = GameProcess.Host())
        {
            GameProcess.Song(host.Home, "a.wav");
            host.Send("key Return");
            host.Screen("scene sv_create_scene");
            // Each start is refused in turn: a count of 2 with an empty playlist, then a blank
            // count, a zero count, and a count that isn't a number.
            host.Send("type maxClients 2", "click start", "click files a.wav", "type maxClients ",
                "click start", "type maxClients 0", "click start", "type maxClients two", "click start");
            // The pause gives any wrong scene change time to show before the check.
            Thread.Sleep(2000);
            Assert.StartsWith("scene sv_create_scene", host.Show());
            host.Send("type maxClients 3", "click start");
            host.Screen("scene sv_lobby_scene", "scndPlayerCount: 0 / 3 players");
        }
    }

    [Fact]
    public void HostLobbyShowsItsAddressCountsPlayersAndDropsOneThatStopsAnswering()
    {
        using (GameProcess host = GameProcess.Host())
        using (GameProcess alice = GameProcess.Player())
        using (GameProcess bob = GameProcess.Player())
        using (GameProcess carol = GameProcess.Player())
        using (GameProcess dave = GameProcess.Player())
        {
            CreateGame(host, 2, "a.wav");
            // The address shows on both the main and the second display.
            host.Screen("mainLocalIp: " + HostIp, "scndLocalIp: " + HostIp, "0 / 2 players");
            Join(alice, "Alice");
            host.Screen("1 / 2 players", "player: Alice");
            Join(bob, "Bob");
            host.Screen("2 / 2 players", "player: Alice", "player: Bob");
            Join(carol, "Carol");
            // With maxClients 2 and the lobby full, the player reports the refusal and the host
            // never lists it.
            carol.WaitFor("Connection refused");
            Assert.DoesNotContain("Carol", host.Show());
            // Killing Bob's process drops him from the host's list and frees his place.
            bob.Dispose();
            Assert.DoesNotContain("Bob", host.Screen("1 / 2 players", "player: Alice"));
            // Started before the lobby fills, the game takes no more players.
            host.Send("click start");
            host.Screen("scene sv_game_scene");
            Join(dave, "Dave");
            dave.WaitFor("Connection refused");
        }
    }

    [Fact]
    public void PlayerSearchNeedsANicknameAndAnAddress()
    {
        using (GameProcess player = GameProcess.Player())
        {
            player.Send("key Return");
            player.Screen("scene cl_search_scene");
            // Connect is tried with neither field, then with only a nickname, then with only an
            // address after the nickname is cleared; none of these may leave the search screen.
            player.Send("click connect", "type nickname Alice", "click connect", "type nickname ",
                "type ip " + HostIp, "click connect");
            Thread.Sleep(2000);
            Assert.StartsWith("scene cl_search_scene", player.Show());
        }
    }

    [Fact]
    public void PlayerLobbyStaysWithoutAHostAndKeepsItsPlaceWithOne()
    {
        using (GameProcess lonely = GameProcess.Player())
        {
            // With nothing listening, the refusal is printed, but the player keeps the lobby and
            // its address.
            Join(lonely, "Lonely");
            lonely.WaitFor("Connection refused");
            lonely.Screen("scene cl_lobby_scene", "ip: " + HostIp);
        }
        // A server that greets otherwise sends the player back to the title screen.
        TcpListener other = new TcpListener(IPAddress.Parse(HostIp), 55555);
        other.Start();
        using (GameProcess turnedAway = GameProcess.Player())
        {
            Join(turnedAway, "TurnedAway");
            // Join returns once the lobby shows, and by then its connection is queued on the
            // listener, so accepting it doesn't hang.
            using (TcpClient peer = other.AcceptTcpClient())
            {
                peer.GetStream().Write(Encoding.UTF8.GetBytes("BUSY"), 0, 4);
                turnedAway.Screen("scene cl_title_scene");
            }
        }
        // Frees the port before the real host binds it.
        other.Stop();
        using (GameProcess host = GameProcess.Host())
        using (GameProcess alice = GameProcess.Player())
        using (GameProcess bob = GameProcess.Player())
        {
            CreateGame(host, 2, "a.wav");
            Join(alice, "Alice");
            Join(bob, "Bob");
            host.Screen("player: Alice", "player: Bob");
            // A keep-alive goes out every two seconds and waits two seconds for its answer.
            host.WaitFor("CONCHECK", 5);
            Assert.DoesNotContain("CONNECTION LOST", host.Log);
            host.Screen("2 / 2 players", "player: Alice", "player: Bob");
            // A player that quits as the game starts is dropped, and the game starts without it.
            bob.Dispose();
            host.Send("click start");
            // The remaining player still completes the start, even though Bob has been killed.
            alice.WaitFor("SYNC DONE");
            alice.Screen("scene cl_game_scene");
        }
    }

    [Fact]
    public void RoundsPlayEachSongTakeOneBuzzEachAndScoreTheHostsJudgement()
    {
        using (GameProcess host = GameProcess.Host())
        using (GameProcess alice = GameProcess.Player())
        using (GameProcess bob = GameProcess.Player())
        {
            CreateGame(host, 2, "one.wav", "two.wav", "three.wav");
            Join(alice, "Alice");
            Join(bob, "Bob");
            host.Screen("2 / 2 players");
            host.Send("click start");
            alice.Screen("scene cl_game_scene");
            bob.Screen("scene cl_game_scene");
            // The song counts down before it plays; a press before the round starts sends nothing.
            host.Screen("scene sv_game_scene", "song: one.wav", "gameTimer: 2");
            Assert.Equal(0, host.Count("[audio] play"));
            alice.Send("key Space");
            // The 60 is the start point picked in CreateGame.
            host.WaitFor("[audio] play currentsong from 60");

            // Round one: Alice's two presses send one buzz, and Bob is blocked after it.
            Thread.Sleep(1000);
            alice.Send("key Space", "key Space");
            // The host prints BLOCK once it takes the first buzz, so Bob's press after it must not
            // win.
            host.WaitFor("BLOCK");
            Thread.Sleep(500);
            bob.Send("key Space");
            double taken = Taken(host.Screen("winner: Alice"), "Alice");
            Assert.InRange(taken, 0.5, 10);
            Judge(host, "Alice", "right");
            // A single RESULT line shows the judgement was sent once.
            Assert.Equal(1, host.Count("RESULT:"));
            host.WaitFor("[audio] play correct from 0");

            // Round two: both press at once; the fastest buzz listed wins; the host says wrong.
            host.WaitFor("[audio] play currentsong from 60", 2);
            Thread.Sleep(1000);
            alice.Send("key Space");
            bob.Send("key Space");
            // A buzz stops the song, so the second stop marks round two's buzz.
            host.WaitFor("[audio] stop currentsong", 2);
            string screen = host.Show();
            string[] buzzed = new[] { "Alice", "Bob" }.Where(nickname => screen.Contains(nickname + " --- "))
                .ToArray();
            Assert.NotEmpty(buzzed);
            // Either or both buzzes may be listed; the one with the smaller time must be the
            // winner shown.
            Judge(host, buzzed.OrderBy(nickname => Taken(screen, nickname)).First(), "wrong");
            host.WaitFor("[audio] play wrong from 0");

            // Round three: nobody buzzes, so the song plays for all of playFor.
            host.WaitFor("[audio] play currentsong from 60", 3);
            Stopwatch playing = Stopwatch.StartNew();
            host.WaitFor("[audio] stop currentsong", 3);
            // playFor is 15 s. The range leaves room for the 100 ms polling and the process's own
            // delays.
            Assert.InRange(playing.Elapsed.TotalSeconds, 14, 20);
            host.Screen("song: three.wav", "winner: <Nobody>");

            // Right adds playFor less the whole seconds taken plus one; wrong adds nothing.
            host.Screen("scene sv_result_scene", "mainPlayers: Alice\\nBob",
                "mainPoints: " + (15 - (int)taken + 1) + "\\n0\\n");
        }
    }

    [Fact]
    public void EndSendsPlayersHomeListsTopScorerFirstAndLetsASecondGameFollow()
    {
        using (GameProcess host = GameProcess.Host())
        using (GameProcess alice = GameProcess.Player())
        using (GameProcess bob = GameProcess.Player())
        {
            CreateGame(host, 2, "one.wav");
            Join(alice, "Alice");
            Join(bob, "Bob");
            host.Screen("2 / 2 players");
            host.Send("click start");
            host.WaitFor("[audio] play currentsong from 60");
            bob.Send("key Space");
            Judge(host, "Bob", "right");
            // Bob's right answer puts him first in both result lists, ahead of Alice's zero.
            host.Screen("scene sv_result_scene", "mainPlayers: Bob\\nAlice", "secondPlayers: Bob\\nAlice");
            // When the game ends, each player is sent back to its title screen.
            alice.Screen("scene cl_title_scene");
            bob.Screen("scene cl_title_scene");
            host.Send("click continue");
            host.Screen("scene sv_title_scene");

            // The same host and player again; the player's nickname is filled in for it.
            CreateGame(host, 1, "two.wav");
            Join(alice, null);
            host.Screen("1 / 1 players", "player: Alice");
            host.Send("click start");
            // Two, because the first game's play line is still in the log.
            host.WaitFor("[audio] play currentsong from 60", 2);
            Thread.Sleep(1000);
            alice.Send("key Space");
            Judge(host, "Alice", "right");
            host.Screen("scene sv_result_scene", "mainPlayers: Alice");
        }
    }
}
