/*
 * Exercises the player and match store, starting each test from an emptied Data folder. The tests
 * cover adding players at 1500, recording matches that move ratings and win, draw and loss counts,
 * deleting a match or a player, and rejecting bad input. Several tests load a second DataService
 * from disk to prove each change reached the data files.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using League_and_Elo_Tracker.Services;
using Xunit;

namespace League_and_Elo_Tracker.Tests
{
    public class DataServiceTests
    {
        [Fact]
        public async Task AddPlayer_IsStoredAt1500AndReadBackByANewDataService()
        {
            var dataService = await TestSupport.StartAsync();

            await dataService.AddPlayerAsync("Alice");

            // A second instance that only loads players proves the new player reached the players
            // file, not just the first instance's memory.
            var reloaded = new DataService();
            await reloaded.LoadPlayersAsync();
            var player = Assert.Single(reloaded.GetAllPlayers());
            Assert.Equal("Alice", player.Name);
            Assert.Equal(1500, player.CurrentElo);
            Assert.Equal(0, player.TotalMatches);
        }

        [Fact]
        public async Task AddMatch_UpdatesRatingsAndCounts_AndEqualScoresMakeADraw()
        {
            var dataService = await TestSupport.StartAsync();
            var alice = await dataService.AddPlayerAsync("Alice");
            var bob = await dataService.AddPlayerAsync("Bob");

            var win = await dataService.AddMatchAsync(alice.Id, bob.Id, 3, 1);
            Assert.False(win.IsDraw);
            // At equal 1500 ratings each side expects 0.5, and 32 × 0.5 = 16 gives the asserted
            // 1516 and 1484, as standard Elo with a factor of 32 does. The high and low marks
            // follow the new ratings.
            Assert.Equal((1516, 1484), (alice.CurrentElo, bob.CurrentElo));
            Assert.Equal((1, 0, 1), (alice.Wins, alice.Losses, alice.TotalMatches));
            Assert.Equal((0, 1, 1), (bob.Wins, bob.Losses, bob.TotalMatches));
            Assert.Equal((1516, 1484), (alice.HighestElo, bob.LowestElo));

            // Equal scores count as a draw: draw counts rise while wins and losses stay as they
            // were.
            var draw = await dataService.AddMatchAsync(alice.Id, bob.Id, 2, 2);
            Assert.True(draw.IsDraw);
            Assert.Equal((1, 1), (alice.Draws, bob.Draws));
            Assert.Equal((1, 1), (alice.Wins, bob.Losses));

            // The returned player objects are the ones the service rates, so setting their ratings
            // here feeds the next match. At 1600 against 1400 Alice expects about 0.76, and 32 ×
            // 0.24 ≈ 7.7 rounds to the asserted 8.
            alice.CurrentElo = 1600;
            bob.CurrentElo = 1400;
            await dataService.AddMatchAsync(alice.Id, bob.Id, 1, 0);
            Assert.Equal((1608, 1392), (alice.CurrentElo, bob.CurrentElo));
            Assert.Equal(3, dataService.GetAllMatches().Count);
        }

        [Fact]
        public async Task DeleteMatch_RevertsOnlyThatMatchsChange_KeepingLaterMatches()
        {
            var dataService = await TestSupport.StartAsync();
            var alice = await dataService.AddPlayerAsync("Alice");
            var bob = await dataService.AddPlayerAsync("Bob");
            var carol = await dataService.AddPlayerAsync("Carol");
            var first = await dataService.AddMatchAsync(alice.Id, bob.Id, 3, 0);
            var second = await dataService.AddMatchAsync(alice.Id, carol.Id, 3, 0);

            // Only the first match's own change is undone: Alice keeps the gain stored on the
            // second match, and Bob, who played only the first, returns to 1500 with no matches.
            await dataService.DeleteMatchAsync(first.Id);

            Assert.Equal(1500 + second.WinnerEloChange, alice.CurrentElo);
            Assert.Equal(1500, bob.CurrentElo);
            Assert.Equal((1, 1), (alice.Wins, alice.TotalMatches));
            Assert.Equal((0, 0), (bob.Losses, bob.TotalMatches));
            Assert.Equal(second.Id, Assert.Single(dataService.GetAllMatches()).Id);

            var reloaded = new DataService();
            await reloaded.LoadPlayersAsync();
            Assert.Equal(1500, reloaded.GetAllPlayers().Single(p => p.Name == "Bob").CurrentElo);
        }

        [Fact]
        public async Task DeletePlayer_RemovesThePlayerAndTheirMatches()
        {
            var dataService = await TestSupport.StartAsync();
            var alice = await dataService.AddPlayerAsync("Alice");
            var bob = await dataService.AddPlayerAsync("Bob");
            var carol = await dataService.AddPlayerAsync("Carol");
            await dataService.AddMatchAsync(alice.Id, bob.Id, 3, 0);
            await dataService.AddMatchAsync(carol.Id, alice.Id, 3, 0);
            var kept = await dataService.AddMatchAsync(bob.Id, carol.Id, 3, 0);

            // Alice won one match and lost one, so both go with her while the Bob–Carol match
            // stays. The reload confirms the matches file shrank too.
            await dataService.DeletePlayerAsync(alice.Id);

            Assert.Equal(new[] { "Bob", "Carol" }, dataService.GetAllPlayers().Select(p => p.Name));
            Assert.Equal(kept.Id, Assert.Single(dataService.GetAllMatches()).Id);
            var reloaded = new DataService();
            await reloaded.LoadMatchesAsync();
            Assert.Single(reloaded.GetAllMatches());
        }

        [Fact]
        public async Task Errors_BlankNameUnknownPlayerOrMissingMatch_ThrowAndChangeNothing()
        {
            var dataService = await TestSupport.StartAsync();
            var alice = await dataService.AddPlayerAsync("Alice");

            // A whitespace-only name, an unknown opponent id and an unknown match id each throw
            // InvalidOperationException. The asserts after show none of them left a partial
            // change.
            await Assert.ThrowsAsync<InvalidOperationException>(() => dataService.AddPlayerAsync("  "));
            await Assert.ThrowsAsync<InvalidOperationException>(() => dataService.AddMatchAsync(alice.Id, Guid.NewGuid(), 1, 0));
            await Assert.ThrowsAsync<InvalidOperationException>(() => dataService.DeleteMatchAsync(Guid.NewGuid()));

            Assert.Single(dataService.GetAllPlayers());
            Assert.Empty(dataService.GetAllMatches());
            Assert.Equal((1500, 0), (alice.CurrentElo, alice.TotalMatches));
        }

        [Fact]
        public async Task NewDataService_MovesDataFilesFromBesideTheProgramIntoData()
        {
            await TestSupport.StartAsync();
            // Removing Data after setup makes the constructor find no Data folder, only the files
            // beside the program.
            Directory.Delete(DataService.DataDirectory, recursive: true);
            var baseDir = AppDomain.CurrentDomain.BaseDirectory;
            const string playersJson = "[{\"id\":\"3f2504e0-4f89-11d3-9a0c-0305e82c3301\",\"name\":\"Legacy\",\"currentElo\":1620}]";
            File.WriteAllText(Path.Combine(baseDir, "players.json"), playersJson);
            File.WriteAllText(Path.Combine(baseDir, "matches.json"), "[]");

            // Construction alone moves both files into Data with their text unchanged, before any
            // load call.
            var dataService = new DataService();

            Assert.False(File.Exists(Path.Combine(baseDir, "players.json")));
            Assert.False(File.Exists(Path.Combine(baseDir, "matches.json")));
            Assert.Equal(playersJson, File.ReadAllText(DataService.PlayersFilePath));
            Assert.True(File.Exists(DataService.MatchesFilePath));
            await dataService.LoadPlayersAsync();
            var player = Assert.Single(dataService.GetAllPlayers());
            Assert.Equal(("Legacy", 1620), (player.Name, player.CurrentElo));
        }
    }
}
