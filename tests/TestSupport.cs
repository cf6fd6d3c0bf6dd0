using System.IO;
using System.Threading.Tasks;
using League_and_Elo_Tracker.Services;
using Xunit;

// Every test works on the one static Data folder, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace League_and_Elo_Tracker.Tests
{
    internal static class TestSupport
    {
        /// <summary>
        /// Empties the Data folder and starts a DataService the way the main window does.
        /// </summary>
        public static async Task<DataService> StartAsync()
        {
            if (Directory.Exists(DataService.DataDirectory))
            {
                Directory.Delete(DataService.DataDirectory, recursive: true);
            }

            var dataService = new DataService();
            await dataService.LoadPlayersAsync();
            await dataService.LoadMatchesAsync();
            return dataService;
        }

        public static string TempFile(string extension, string? content = null)
        {
            var path = Path.Combine(Path.GetTempPath(), $"elo-test-{System.Guid.NewGuid():N}{extension}");
            if (content != null)
            {
                File.WriteAllText(path, content);
            }

            return path;
        }
    }
}
