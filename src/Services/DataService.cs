using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using League_and_Elo_Tracker.Models;

namespace League_and_Elo_Tracker.Services
{
    /// <summary>
    /// Service for managing JSON file persistence with async patterns
    /// Handles efficient loading on startup and saving after each change
    /// </summary>
    public class DataService
    {
        // All data lives in a Data folder under the application's base directory.
        public static readonly string DataDirectory = Path.Combine(
            AppDomain.CurrentDomain.BaseDirectory,
            "Data");

        /// <summary>
        /// These are static so BackupService can reach the same paths without an instance.
        /// </summary>
        public static readonly string PlayersFilePath = Path.Combine(DataDirectory, "players.json");
        public static readonly string MatchesFilePath = Path.Combine(DataDirectory, "matches.json");

        private List<Player> _players;
        private List<Match> _matches;
        private readonly JsonSerializerOptions _jsonOptions;
        private readonly string _playersFilePath = PlayersFilePath;
        private readonly string _matchesFilePath = MatchesFilePath;

        public DataService()
        {
            _players = new List<Player>();
            _matches = new List<Match>();
            // The directory must exist before the migration moves files into it and before any
            // load or save writes there.
            Directory.CreateDirectory(DataDirectory);
            // Migration runs in the constructor, so it is done before the first load reads the
            // Data folder.
            MigrateLegacyDataFiles();
            _jsonOptions = new JsonSerializerOptions
            {
                WriteIndented = true,
                PropertyNameCaseInsensitive = true
            };
        }

        /// <summary>
        /// Move data files found next to the executable into the Data directory,
        /// unless the Data directory already holds them.
        /// </summary>
        private static void MigrateLegacyDataFiles()
        {
            var baseDir = AppDomain.CurrentDomain.BaseDirectory;
            foreach (var destination in new[] { PlayersFilePath, MatchesFilePath })
            {
                var source = Path.Combine(baseDir, Path.GetFileName(destination));
                // An existing file in the Data folder always wins; the old file beside the
                // executable is then left where it is.
                if (File.Exists(source) && !File.Exists(destination))
                {
                    try
                    {
                        File.Move(source, destination);
                    }
                    catch (Exception ex)
                    {
                        // A failed move is logged and not rethrown, so startup continues; the file
                        // is copied instead, over any part the move wrote, so its data is still
                        // loaded, and only when the copy fails too does the load create an empty
                        // file in its place.
                        Logger.Log(ex, $"Failed to move {source} into the Data folder");
                        try
                        {
                            File.Copy(source, destination, overwrite: true);
                        }
                        catch (Exception copyEx)
                        {
                            Logger.Log(copyEx, $"Failed to copy {source} into the Data folder");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Load all players from JSON file - called once on app startup
        /// </summary>
        public async Task LoadPlayersAsync()
        {
            try
            {
                if (!File.Exists(_playersFilePath))
                {
                    // Initialize empty file if it doesn't exist
                    await File.WriteAllTextAsync(_playersFilePath, "[]");
                    _players = new List<Player>();
                    return;
                }

                var json = await File.ReadAllTextAsync(_playersFilePath);
                
                // An empty or whitespace-only file counts as no players rather than a JSON error.
                if (string.IsNullOrWhiteSpace(json))
                {
                    _players = new List<Player>();
                    return;
                }

                // A literal JSON null deserializes to null, and the coalesce turns it into an
                // empty list.
                _players = JsonSerializer.Deserialize<List<Player>>(json, _jsonOptions) ?? new List<Player>();
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Error loading players: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Load all matches from JSON file - called once on app startup
        /// </summary>
        public async Task LoadMatchesAsync()
        {
            try
            {
                if (!File.Exists(_matchesFilePath))
                {
                    // Initialize empty file if it doesn't exist
                    await File.WriteAllTextAsync(_matchesFilePath, "[]");
                    _matches = new List<Match>();
                    return;
                }

                var json = await File.ReadAllTextAsync(_matchesFilePath);
                
                if (string.IsNullOrWhiteSpace(json))
                {
                    _matches = new List<Match>();
                    return;
                }

                // A literal JSON null becomes an empty list here too, the same as for players.
                _matches = JsonSerializer.Deserialize<List<Match>>(json, _jsonOptions) ?? new List<Match>();
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Error loading matches: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Save all players to JSON file - called after any player modification
        /// </summary>
        public async Task SavePlayersAsync()
        {
            try
            {
                // The whole list is written out on each save, so every change rewrites the full
                // file.
                var json = JsonSerializer.Serialize(_players, _jsonOptions);
                await File.WriteAllTextAsync(_playersFilePath, json);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Error saving players: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Save all matches to JSON file - called after any match modification
        /// </summary>
        public async Task SaveMatchesAsync()
        {
            try
            {
                var json = JsonSerializer.Serialize(_matches, _jsonOptions);
                await File.WriteAllTextAsync(_matchesFilePath, json);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Error saving matches: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Add a new player with default Elo 1500 and save immediately
        /// </summary>
        public async Task<Player> AddPlayerAsync(string name)
        {
            try
            {
                // The name is stored exactly as given, without trimming; duplicate names are
                // allowed because players are told apart by Id.
                if (string.IsNullOrWhiteSpace(name))
                {
                    throw new ArgumentException("Player name cannot be empty", nameof(name));
                }

                var newPlayer = new Player
                {
                    Id = Guid.NewGuid(),
                    Name = name,
                    CurrentElo = 1500,
                    HighestElo = 1500,
                    LowestElo = 1500,
                    Wins = 0,
                    Losses = 0,
                    Draws = 0,
                    TotalMatches = 0
                };

                _players.Add(newPlayer);
                // The player is added to memory before the save, so if the save fails the player
                // stays in the list unsaved.
                await SavePlayersAsync();
                return newPlayer;
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Error adding player: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Delete a player by ID and ALL their matches, then save both files
        /// </summary>
        public async Task DeletePlayerAsync(Guid id)
        {
            try
            {
                // Remove player
                _players.RemoveAll(p => p.Id == id);

                // Remove all matches involving this player
                _matches.RemoveAll(m => m.WinnerId == id || m.LoserId == id);

                // Save both files
                await SavePlayersAsync();
                await SaveMatchesAsync();
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Error deleting player: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Get all players from in-memory cache (NO file I/O)
        /// </summary>
        public ReadOnlyCollection<Player> GetAllPlayers()
        {
            return _players.AsReadOnly();
        }

        /// <summary>
        /// Get all matches from in-memory cache (NO file I/O)
        /// </summary>
        public ReadOnlyCollection<Match> GetAllMatches()
        {
            return _matches.AsReadOnly();
        }

        /// <summary>
        /// Add a new match and update both players' Elo ratings
        /// </summary>
        public async Task<Match> AddMatchAsync(Guid winnerId, Guid loserId, int winnerScore, int loserScore)
        {
            // A match added this way takes the current local time as its date.
            return await AddMatchAsync(winnerId, loserId, winnerScore, loserScore, DateTime.Now);
        }

        /// <summary>
        /// Add a new match with a custom date and update both players' Elo ratings
        /// </summary>
        public async Task<Match> AddMatchAsync(Guid winnerId, Guid loserId, int winnerScore, int loserScore, DateTime matchDate)
        {
            try
            {
                // The same id may be passed as winner and loser; nothing here rejects it.
                var winner = _players.FirstOrDefault(p => p.Id == winnerId);
                var loser = _players.FirstOrDefault(p => p.Id == loserId);

                if (winner == null)
                {
                    throw new ArgumentException($"Winner with ID {winnerId} not found", nameof(winnerId));
                }

                if (loser == null)
                {
                    throw new ArgumentException($"Loser with ID {loserId} not found", nameof(loserId));
                }

                // Determine if it's a draw based on scores
                bool isDraw = winnerScore == loserScore;

                // Calculate Elo changes using the appropriate algorithm
                int winnerEloChange, loserEloChange;
                if (isDraw)
                {
                    (winnerEloChange, loserEloChange) = EloCalculator.CalculateEloChangeDraw(winner.CurrentElo, loser.CurrentElo);
                }
                else
                {
                    (winnerEloChange, loserEloChange) = EloCalculator.CalculateEloChange(winner.CurrentElo, loser.CurrentElo);
                }

                // Update player Elo ratings
                int winnerNewElo = winner.CurrentElo + winnerEloChange;
                int loserNewElo = loser.CurrentElo + loserEloChange;

                // Create match record
                var matchRecord = new Match(winnerId, winner.Name, loserId, loser.Name,
                    winnerScore, loserScore, winnerEloChange, loserEloChange,
                    winnerNewElo, loserNewElo, isDraw);

                // Set custom match date
                matchRecord.MatchDate = matchDate;

                // Update player statistics
                if (isDraw)
                {
                    winner.UpdateStats(isWin: false, isDraw: true, winnerNewElo);
                    loser.UpdateStats(isWin: false, isDraw: true, loserNewElo);
                }
                else
                {
                    winner.UpdateStats(isWin: true, isDraw: false, winnerNewElo);
                    loser.UpdateStats(isWin: false, isDraw: false, loserNewElo);
                }

                // Add to matches collection
                _matches.Add(matchRecord);

                // Save both files
                await SavePlayersAsync();
                // The players file is saved before the matches file; if the second save fails, the
                // updated ratings are on disk without the match record.
                await SaveMatchesAsync();

                return matchRecord;
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Error adding match: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Delete a match and recalculate all affected players' stats
        /// </summary>
        public async Task DeleteMatchAsync(Guid matchId)
        {
            try
            {
                var match = _matches.FirstOrDefault(m => m.Id == matchId);
                if (match == null)
                {
                    throw new ArgumentException($"Match with ID {matchId} not found", nameof(matchId));
                }
                            
                // Find players
                var winner = _players.FirstOrDefault(p => p.Id == match.WinnerId);
                var loser = _players.FirstOrDefault(p => p.Id == match.LoserId);
                            
                // If either player has been deleted, the match is still removed, and nothing is
                // changed for the remaining player.
                if (winner != null && loser != null)
                {
                    // Reverse stats based on whether it was a draw or win
                    if (match.IsDraw)
                    {
                        winner.Draws--;
                        loser.Draws--;
                    }
                    else
                    {
                        winner.Wins--;
                        loser.Losses--;
                    }
                                
                    winner.TotalMatches--;
                    // Only this match's own change is taken off the current rating, so the changes
                    // from later matches by this player are kept.
                    winner.CurrentElo -= match.WinnerEloChange;
                                
                    // HighestElo and LowestElo are not touched here, so a peak or low reached in
                    // this match stays recorded.
                    loser.TotalMatches--;
                    loser.CurrentElo -= match.LoserEloChange;
                }
                            
                // Remove match
                _matches.Remove(match);
                            
                // Save both
                await SavePlayersAsync();
                await SaveMatchesAsync();
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Error deleting match: {ex.Message}", ex);
            }
        }
    }
}
