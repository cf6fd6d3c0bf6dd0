/*
 * Takes a zip backup right after adding two players and one match. It then checks that the zip
 * holds exactly two entries, players.json and matches.json, each with the same text as the
 * service's current data file.
 */
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using League_and_Elo_Tracker.Services;
using Xunit;

namespace League_and_Elo_Tracker.Tests
{
    public class BackupServiceTests
    {
        [Fact]
        public async Task CreateBackup_ZipHoldsTheCurrentPlayersAndMatches()
        {
            var dataService = await TestSupport.StartAsync();
            var backupService = new BackupService(dataService);
            var alice = await dataService.AddPlayerAsync("Alice");
            var bob = await dataService.AddPlayerAsync("Bob");
            await dataService.AddMatchAsync(alice.Id, bob.Id, 3, 0);

            var zipPath = await backupService.CreateZipBackupAsync();
            try
            {
                using var archive = ZipFile.OpenRead(zipPath);
                Assert.Equal(2, archive.Entries.Count);
                // Entries are looked up by name, so their order inside the archive does not
                // matter.
                foreach (var (entryName, dataPath) in new[] { ("players.json", DataService.PlayersFilePath), ("matches.json", DataService.MatchesFilePath) })
                {
                    using var reader = new StreamReader(archive.GetEntry(entryName)!.Open());
                    Assert.Equal(File.ReadAllText(dataPath), reader.ReadToEnd());
                }
            }
            finally
            {
                // Runs even when an assertion fails, so no backup zip is left behind.
                File.Delete(zipPath);
            }
        }
    }
}
