using System;
using System.IO;
using System.Threading.Tasks;
using System.IO.Compression;
using Microsoft.Win32;

namespace League_and_Elo_Tracker.Services
{
    /// <summary>
    /// Service for handling data backups and restores
    /// </summary>
    public class BackupService
    {
        private readonly DataService _dataService;
        private readonly string _backupDirectory;
        private readonly string _playersFilePath;
        private readonly string _matchesFilePath;

        public BackupService(DataService dataService)
        {
            _dataService = dataService ?? throw new ArgumentNullException(nameof(dataService));
            // The target folder is resolved once at construction, so a Downloads folder created
            // later is not used until a new instance exists.
            _backupDirectory = GetDownloadsFolderPath();
            // The paths are taken from DataService so that backup and restore touch the same files
            // the app loads and saves.
            _playersFilePath = DataService.PlayersFilePath;
            _matchesFilePath = DataService.MatchesFilePath;
        }

        /// <summary>
        /// Get Downloads folder path with fallback
        /// </summary>
        private static string GetDownloadsFolderPath()
        {
            string userProfile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            string downloadsPath = Path.Combine(userProfile, "Downloads");
            
            // Fallback to user profile if Downloads doesn't exist
            if (!Directory.Exists(downloadsPath))
            {
                return userProfile;
            }
            
            return downloadsPath;
        }

        /// <summary>
        /// Create a ZIP backup file containing both data files
        /// </summary>
        public Task<string> CreateZipBackupAsync()
        {
            // Everything here runs synchronously, and the result is wrapped in a completed task.
            // Any failure is rethrown as InvalidOperationException with the original error kept as
            // the inner exception.
            try
            {
                // Ensure files exist
                if (!File.Exists(_playersFilePath))
                {
                    // Both files are checked before the archive is opened, so a missing file never
                    // leaves a half-written zip behind.
                    throw new FileNotFoundException("players.json file not found", _playersFilePath);
                }
                if (!File.Exists(_matchesFilePath))
                {
                    throw new FileNotFoundException("matches.json file not found", _matchesFilePath);
                }

                // Create timestamp for backup file name
                string timestamp = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
                // The file name has a one-second resolution; two backups in the same second write
                // to the same path, and FileMode.Create overwrites the first.
                string backupFileName = $"Backup_{timestamp}.zip";
                string backupPath = Path.Combine(_backupDirectory, backupFileName);

                // Create ZIP file
                using (FileStream zipToOpen = new(backupPath, FileMode.Create))
                using (ZipArchive archive = new(zipToOpen, ZipArchiveMode.Create))
                {
                    // Add players.json
                    archive.CreateEntryFromFile(_playersFilePath, "players.json", CompressionLevel.Optimal);
                    
                    // Add matches.json
                    archive.CreateEntryFromFile(_matchesFilePath, "matches.json", CompressionLevel.Optimal);
                }

                return Task.FromResult(backupPath);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Error creating backup: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Restore data by allowing user to select a ZIP file
        /// </summary>
        public async Task RestoreFromSelectedZipAsync()
        {
            try
            {
                // Open file dialog to select backup ZIP file
                OpenFileDialog openFileDialog = new OpenFileDialog
                {
                    Filter = "ZIP files (*.zip)|*.zip|All files (*.*)|*.*",
                    Title = "Select Backup File to Restore",
                    DefaultExt = ".zip",
                    CheckFileExists = true,
                    CheckPathExists = true
                };

                // ShowDialog returns bool?, so comparing with true treats both false and null as a
                // cancel.
                if (openFileDialog.ShowDialog() != true)
                {
                    return; // User cancelled
                }

                string selectedZipPath = openFileDialog.FileName;

                if (!File.Exists(selectedZipPath))
                {
                    throw new FileNotFoundException("Selected ZIP file not found", selectedZipPath);
                }

                // Ensure Data directory exists
                Directory.CreateDirectory(DataService.DataDirectory);

                // Extract files from ZIP
                bool playersInArchive = false;
                bool matchesInArchive = false;

                // Entries are looked up by exact name, matching the names written by
                // CreateZipBackupAsync.
                using (ZipArchive archive = ZipFile.OpenRead(selectedZipPath))
                {
                    // Both entries are looked up before either is extracted, and the flags record
                    // which of them the archive holds; an archive that holds only one of the two
                    // files leaves both live files untouched when the incomplete-backup error is
                    // thrown below.
                    ZipArchiveEntry? playersEntry = archive.GetEntry("players.json");
                    ZipArchiveEntry? matchesEntry = archive.GetEntry("matches.json");
                    playersInArchive = playersEntry != null;
                    matchesInArchive = matchesEntry != null;

                    if (playersEntry != null && matchesEntry != null)
                    {
                        // Extract players.json
                        playersEntry.ExtractToFile(_playersFilePath, overwrite: true);

                        // Extract matches.json
                        matchesEntry.ExtractToFile(_matchesFilePath, overwrite: true);
                    }
                }

                // Verify both files were in the archive
                if (!playersInArchive || !matchesInArchive)
                {
                    // The message lists whichever names are missing, joined by " and " only when
                    // both are absent.
                    throw new InvalidOperationException(
                        $"Backup ZIP file is incomplete. Missing " +
                        $"{(!playersInArchive ? "players.json" : "")}" +
                        $"{(!playersInArchive && !matchesInArchive ? " and " : "")}" +
                        $"{(!matchesInArchive ? "matches.json" : "")}");
                }

                // Reload data after restore
                await _dataService.LoadPlayersAsync();
                // The in-memory lists are replaced by reloading, so a save that happens after the
                // restore writes the restored data rather than the old data.
                await _dataService.LoadMatchesAsync();
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Error restoring backup: {ex.Message}", ex);
            }
        }
    }
}
