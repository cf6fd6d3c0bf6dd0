/*
 * Backs the main window of a league tracker: it holds the player and match collections the view
 * binds to, exposes one command per user action, and passes each action to the data, backup or
 * import/export service. Most actions that change data finish by calling RefreshAllAsync.
 * RefreshAllAsync reloads players and matches from the data service, sorts players by descending
 * CurrentElo and numbers their ranks, then rebuilds the match lists and summary values.
 * AddPlayerAsync instead inserts the new player locally and re-sorts in place. Each action that
 * calls a service catches its own exceptions and reports them in StatusMessage and in a message
 * box, so a failing call does not stop the window.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using League_and_Elo_Tracker.Models;
using League_and_Elo_Tracker.Services;
using Microsoft.Win32;

namespace League_and_Elo_Tracker.ViewModels
{
    /// <summary>
    /// Setters raise PropertyChanged only when the value really changes. The computed summary
    /// properties have no setters, so RaiseSummaryChanged raises their names for them.
    /// </summary>
    public class MainWindowViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Set once in the constructor, which rejects null, so the handlers below use them without
        /// checks.
        /// </summary>
        private readonly DataService _dataService;
        private readonly BackupService _backupService;
        private readonly ImportExportService _importExportService;

        private Player? _selectedWinner;
        private Player? _selectedLoser;
        /// <summary>
        /// Starts at the time the view model is created and is reset to the current time after each
        /// recorded match.
        /// </summary>
        private DateTime _matchDate = DateTime.Now;
        /// <summary>
        /// Both scores start at 0 and are reset to 0 after a match is recorded; AddMatchAsync
        /// rejects negative values.
        /// </summary>
        private int _winnerScore;
        private int _loserScore;
        private string _statusMessage = string.Empty;
        /// <summary>
        /// Written only by RefreshAllAsync, from the number of matches the data service returned on
        /// that load.
        /// </summary>
        private int _totalMatchCount;
        private string _newPlayerName = string.Empty;
        /// <summary>
        /// Size of TopRankedPlayers: the first ten entries of the sorted Players are copied in, or
        /// all of them when there are fewer.
        /// </summary>
        private const int TopRankedPlayerCount = 10;

        /// <summary>
        /// Kept ordered by descending CurrentElo after every refresh or add, with ranks numbered
        /// from that order, so index 0 is always the top player.
        /// </summary>
        public ObservableCollection<Player> Players { get; }
        /// <summary>
        /// Holds every loaded match, newest MatchDate first; LatestMatches holds only the first
        /// five of the same order.
        /// </summary>
        public ObservableCollection<Match> RecentMatches { get; }
        public ObservableCollection<Match> LatestMatches { get; }
        /// <summary>
        /// Rebuilt by RaiseSummaryChanged from the head of Players, so it is only as current as the
        /// last sort.
        /// </summary>
        public ObservableCollection<Player> TopRankedPlayers { get; }

        /// <summary>
        /// Exposed read-only to the view and changed only inside RefreshAllAsync.
        /// </summary>
        public int TotalMatchCount
        {
            get => _totalMatchCount;
            private set
            {
                if (_totalMatchCount != value)
                {
                    _totalMatchCount = value;
                    OnPropertyChanged(nameof(TotalMatchCount));
                }
            }
        }

        /// <summary>
        /// PlayerCount, TopPlayerName, TopPlayerElo and AverageElo are computed from Players on
        /// each read. The view learns of changes only when RaiseSummaryChanged raises their names.
        /// </summary>
        public int PlayerCount => Players.Count;

        public string TopPlayerName
        {
            get
            {
                // Relies on Players being sorted by descending Elo. An empty list shows a dash
                // instead of throwing on index 0.
                return Players.Count == 0 ? "—" : Players[0].Name;
            }
        }

        public string TopPlayerElo
        {
            get
            {
                return Players.Count == 0 ? "—" : Players[0].CurrentElo.ToString();
            }
        }

        public int AverageElo
        {
            get
            {
                if (Players.Count == 0)
                {
                    return 0;
                }

                // Rounds the mean Elo to an integer. Math.Round rounds an exact half to the even
                // neighbour, so players at 1500 and 1501 average 1500.5 and show 1500. Players at
                // 1500, 1501 and 1503 average 1501.33 and show 1501.
                return (int)Math.Round(Players.Average(p => p.CurrentElo));
            }
        }

        /// <summary>
        /// Compared by reference in the setter, but by Id in AddMatchAsync; cleared to null after a
        /// match is recorded.
        /// </summary>
        public Player? SelectedWinner
        {
            get => _selectedWinner;
            set
            {
                if (_selectedWinner != value)
                {
                    _selectedWinner = value;
                    OnPropertyChanged(nameof(SelectedWinner));
                }
            }
        }

        public Player? SelectedLoser
        {
            get => _selectedLoser;
            set
            {
                if (_selectedLoser != value)
                {
                    _selectedLoser = value;
                    OnPropertyChanged(nameof(SelectedLoser));
                }
            }
        }

        /// <summary>
        /// AddMatchAsync orders the two players by this score and LoserScore, so whichever player
        /// has the higher score is sent first, whichever picker holds them.
        /// </summary>
        public int WinnerScore
        {
            get => _winnerScore;
            set
            {
                if (_winnerScore != value)
                {
                    _winnerScore = value;
                    OnPropertyChanged(nameof(WinnerScore));
                }
            }
        }

        public int LoserScore
        {
            get => _loserScore;
            set
            {
                if (_loserScore != value)
                {
                    _loserScore = value;
                    OnPropertyChanged(nameof(LoserScore));
                }
            }
        }

        public DateTime MatchDate
        {
            get => _matchDate;
            set
            {
                if (_matchDate != value)
                {
                    _matchDate = value;
                    OnPropertyChanged(nameof(MatchDate));
                }
            }
        }

        /// <summary>
        /// Each action writes its outcome or its error here, and a later write replaces it.
        /// </summary>
        public string StatusMessage
        {
            get => _statusMessage;
            set
            {
                if (_statusMessage != value)
                {
                    _statusMessage = value;
                    OnPropertyChanged(nameof(StatusMessage));
                }
            }
        }

        /// <summary>
        /// Read and validated by AddPlayerAsync. Cleared after a successful add or a cancel, but
        /// left as typed when an add is rejected, so the user can correct it.
        /// </summary>
        public string NewPlayerName
        {
            get => _newPlayerName;
            set
            {
                if (_newPlayerName != value)
                {
                    _newPlayerName = value;
                    OnPropertyChanged(nameof(NewPlayerName));
                }
            }
        }

        /// <summary>
        /// Each command wraps one private handler. The two generic ones pass their command
        /// parameter through as the Player or Match to delete.
        /// </summary>
        public ICommand AddPlayerCommand { get; }
        public ICommand CancelAddPlayerCommand { get; }
        public ICommand DeletePlayerCommand { get; }
        public ICommand AddMatchCommand { get; }
        public ICommand DeleteMatchCommand { get; }
        public ICommand ImportPlayersFromCsvCommand { get; }
        public ICommand ImportMatchesFromCsvCommand { get; }
        public ICommand ImportLeagueRoundsFromExcelCommand { get; }
        public ICommand ExportPlayersToCsvCommand { get; }
        public ICommand ExportPlayersEloToCsvCommand { get; }
        public ICommand ExportMatchesToCsvCommand { get; }
        public ICommand CreateBackupCommand { get; }
        public ICommand RestoreBackupCommand { get; }

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Only creates empty collections and the commands; nothing is loaded here, so the lists
        /// stay empty until RefreshAllAsync is called.
        /// </summary>
        public MainWindowViewModel(DataService dataService, BackupService backupService, ImportExportService importExportService)
        {
            _dataService = dataService ?? throw new ArgumentNullException(nameof(dataService));
            _backupService = backupService ?? throw new ArgumentNullException(nameof(backupService));
            _importExportService = importExportService ?? throw new ArgumentNullException(nameof(importExportService));

            Players = new ObservableCollection<Player>();
            RecentMatches = new ObservableCollection<Match>();
            LatestMatches = new ObservableCollection<Match>();
            TopRankedPlayers = new ObservableCollection<Player>();

            AddPlayerCommand = new RelayCommand(async () => await AddPlayerAsync());
            CancelAddPlayerCommand = new RelayCommand(async () => await CancelAddPlayerAsync());
            // The null-forgiving operator only silences the compiler; a null parameter still
            // reaches DeletePlayerAsync, which returns early on null. DeleteMatchCommand works the
            // same way.
            DeletePlayerCommand = new RelayCommand<Player>(async (player) => await DeletePlayerAsync(player!));
            AddMatchCommand = new RelayCommand(async () => await AddMatchAsync());
            DeleteMatchCommand = new RelayCommand<Match>(async (match) => await DeleteMatchAsync(match!));
            ImportPlayersFromCsvCommand = new RelayCommand(async () => await ImportPlayersFromCsvAsync());
            ImportMatchesFromCsvCommand = new RelayCommand(async () => await ImportMatchesFromCsvAsync());
            ImportLeagueRoundsFromExcelCommand = new RelayCommand(async () => await ImportLeagueRoundsFromExcelAsync());
            ExportPlayersToCsvCommand = new RelayCommand(async () => await ExportPlayersToCsvAsync());
            ExportPlayersEloToCsvCommand = new RelayCommand(async () => await ExportPlayersEloToCsvAsync());
            ExportMatchesToCsvCommand = new RelayCommand(async () => await ExportMatchesToCsvAsync());
            CreateBackupCommand = new RelayCommand(async () => await CreateBackupAsync());
            RestoreBackupCommand = new RelayCommand(async () => await RestoreBackupAsync());
        }

        /// <summary>
        /// Reloads both lists from storage and rebuilds everything the view shows. Players must be
        /// loaded, sorted and ranked before RaiseSummaryChanged runs, because the summary reads
        /// Players[0] and the first ten entries. An exception is reported and not rethrown, so
        /// callers carry on afterwards and then overwrite StatusMessage with their own text.
        /// </summary>
        public async Task RefreshAllAsync()
        {
            try
            {
                await _dataService.LoadPlayersAsync();
                // OrderByDescending is a stable sort, so players with equal Elo keep the order
                // GetAllPlayers returned and get consecutive, distinct ranks.
                var playersListFromService = _dataService.GetAllPlayers()
                    .OrderByDescending(p => p.CurrentElo)
                    .ToList();

                // Cleared and refilled rather than replaced, because Players is a get-only
                // collection the view is bound to.
                Players.Clear();
                foreach (var player in playersListFromService)
                {
                    Players.Add(player);
                }

                // Must follow the sort, since ranks are taken from list position.
                AssignRanks();

                await _dataService.LoadMatchesAsync();
                var matchesFromService = _dataService.GetAllMatches();
                // Newest first; both match collections are filled from this one ordered list.
                var allMatchesList = matchesFromService
                    .OrderByDescending(m => m.MatchDate)
                    .ToList();
                RecentMatches.Clear();
                foreach (var match in allMatchesList)
                {
                    RecentMatches.Add(match);
                }

                LatestMatches.Clear();
                // Take(5) yields fewer items when fewer than five matches exist.
                foreach (var match in allMatchesList.Take(5))
                {
                    LatestMatches.Add(match);
                }

                TotalMatchCount = matchesFromService.Count;

                // Runs after Players is final, so TopRankedPlayers and the computed summary values
                // are read from the new order.
                RaiseSummaryChanged();
                StatusMessage = $"Loaded {Players.Count} players and {TotalMatchCount} matches";
            }
            catch (Exception ex)
            {
                StatusMessage = $"Error refreshing data: {ex.Message}";
                MessageBox.Show($"Error refreshing data: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Writes 1-based ranks in the current list order, so it must run after sorting. For Elos
        /// 1620, 1540, 1540 the ranks become 1, 2, 3; tied players do not share a rank.
        /// </summary>
        private void AssignRanks()
        {
            for (int i = 0; i < Players.Count; i++)
            {
                Players[i].Rank = i + 1;
            }
        }

        /// <summary>
        /// Copies the first TopRankedPlayerCount entries of Players into TopRankedPlayers, then
        /// raises change notifications for the four computed summary properties. Callers must sort
        /// and rank Players first.
        /// </summary>
        private void RaiseSummaryChanged()
        {
            TopRankedPlayers.Clear();
            foreach (var player in Players.Take(TopRankedPlayerCount))
            {
                TopRankedPlayers.Add(player);
            }

            OnPropertyChanged(nameof(PlayerCount));
            OnPropertyChanged(nameof(TopPlayerName));
            OnPropertyChanged(nameof(TopPlayerElo));
            OnPropertyChanged(nameof(AverageElo));
        }

        /// <summary>
        /// Validates the typed name, asks the data service to create the player, then inserts it
        /// locally and re-sorts instead of reloading from storage. A rejected name shows a warning
        /// and returns without clearing NewPlayerName. For example, "  Al " trims to "Al" (length
        /// 2) and passes, while " A " trims to "A" and is rejected.
        /// </summary>
        private async Task AddPlayerAsync()
        {
            try
            {
                string? playerName = NewPlayerName;

                // Validate player name
                if (string.IsNullOrWhiteSpace(playerName))
                {
                    MessageBox.Show("Please enter a player name.", "Validation Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Trim whitespace and validate length
                playerName = playerName.Trim();
                if (playerName.Length < 2)
                {
                    MessageBox.Show("Player name must be at least 2 characters long.", "Validation Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Check if player with this name already exists
                if (Players.Any(p => string.Equals(p.Name, playerName, StringComparison.OrdinalIgnoreCase)))
                {
                    MessageBox.Show("A player with this name already exists.", "Duplicate Name", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Reached only after the trimmed name passed a case-insensitive duplicate check
                // against Players, so "al" is refused when "Al" exists. The trimmed name is what
                // is passed to the service.
                var player = await _dataService.AddPlayerAsync(playerName);
                // The new player is appended and then the whole list is re-sorted, so it lands at
                // its Elo position. If its Elo equals others', the stable sort places it after
                // them.
                Players.Add(player);

                var sortedPlayers = Players
                    .OrderByDescending(p => p.CurrentElo)
                    .ToList();

                // Refilled in sorted order for the same reason as in RefreshAllAsync: the bound
                // collection is kept, not replaced.
                Players.Clear();
                foreach (var p in sortedPlayers)
                {
                    Players.Add(p);
                }

                // Every rank is renumbered, because the insertion shifts everyone below the new
                // player down by one.
                AssignRanks();

                RaiseSummaryChanged();

                // Cleared only on success; each failure path above returns before reaching this.
                NewPlayerName = string.Empty;

                StatusMessage = $"Added player: {player.Name}";
            }
            catch (Exception ex)
            {
                StatusMessage = $"Error adding player: {ex.Message}";
                MessageBox.Show($"Error adding player: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Clears the typed name and status without touching any service. It completes
        /// synchronously and returns a finished task, so it fits the Func&lt;Task&gt; that
        /// RelayCommand takes.
        /// </summary>
        private async Task CancelAddPlayerAsync()
        {
            NewPlayerName = string.Empty;
            StatusMessage = "Cancelled adding player";
            await Task.CompletedTask;
        }

        /// <summary>
        /// Asks for confirmation, then deletes by Id and reloads everything. The dialog says the
        /// player's matches are deleted too, which is left to the data service. Answering No
        /// changes nothing, not even the status.
        /// </summary>
        private async Task DeletePlayerAsync(Player? player)
        {
            if (player == null) return;

            try
            {
                var result = MessageBox.Show(
                    $"Are you sure you want to delete player '{player.Name}'?\n\nThis will also delete all their matches.",
                    "Confirm Deletion",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Warning);

                if (result == MessageBoxResult.Yes)
                {
                    await _dataService.DeletePlayerAsync(player.Id);
                    await RefreshAllAsync();
                    // Set after the refresh so it replaces the "Loaded ..." status that
                    // RefreshAllAsync writes; the name is read from the object still held here.
                    StatusMessage = $"Deleted player: {player.Name}";
                }
            }
            catch (Exception ex)
            {
                StatusMessage = $"Error deleting player: {ex.Message}";
                MessageBox.Show($"Error deleting player: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Validates the two picks and the scores, records the match with the higher score first,
        /// reloads all data, then resets the form. For example, picks A with 3 and B with 5 call
        /// AddMatchAsync(B.Id, A.Id, 5, 3, date).
        /// </summary>
        private async Task AddMatchAsync()
        {
            try
            {
                if (SelectedWinner == null || SelectedLoser == null)
                {
                    MessageBox.Show("Please select both winner and loser.", "Validation Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Compares by Id, so two distinct Player objects for the same player are still
                // refused.
                if (SelectedWinner.Id == SelectedLoser.Id)
                {
                    MessageBox.Show("Winner and loser must be different players.", "Validation Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Equal scores, including 0-0, pass validation and take the second branch below
                // with the picks in their original order.
                if (WinnerScore < 0 || LoserScore < 0)
                {
                    MessageBox.Show("Both scores must be 0 or greater.", "Validation Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // The higher score wins, so Player 2 goes first, with the scores swapped, when
                // their score is higher.
                var match = LoserScore > WinnerScore
                    ? await _dataService.AddMatchAsync(SelectedLoser.Id, SelectedWinner.Id, LoserScore, WinnerScore, MatchDate)
                    : await _dataService.AddMatchAsync(SelectedWinner.Id, SelectedLoser.Id, WinnerScore, LoserScore, MatchDate);


                // RefreshAllAsync reports its own errors and returns normally, so the form is
                // reset and the status below replaces any refresh error either way.
                await RefreshAllAsync();
                SelectedWinner = null;
                SelectedLoser = null;
                WinnerScore = 0;
                LoserScore = 0;
                MatchDate = DateTime.Now;
                // Built from the returned match rather than the form fields, which have already
                // been reset by this point.
                var outcomeMessage = match.IsDraw
                    ? $"{match.Player1Name} drew with {match.Player2Name} ({match.Player1Score}-{match.Player2Score})"
                    : $"{match.WinnerName} defeated {match.LoserName} ({match.WinnerScore}-{match.LoserScore})";
                StatusMessage = $"Match recorded: {outcomeMessage} on {match.MatchDate:yyyy-MM-dd}";
            }
            catch (Exception ex)
            {
                StatusMessage = $"Error adding match: {ex.Message}";
                MessageBox.Show($"Error adding match: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Confirms, deletes by Id and reloads all data. The dialog says both players' Elo changes
        /// are reverted, which is left to the data service; answering No changes nothing.
        /// </summary>
        private async Task DeleteMatchAsync(Match? match)
        {
            if (match == null) return;

            try
            {
                var result = MessageBox.Show(
                    $"Are you sure you want to delete this match?\n\n" +
                    $"{match.WinnerName} defeated {match.LoserName} ({match.WinnerScore}-{match.LoserScore})\n" +
                    $"Date: {match.MatchDate:yyyy-MM-dd HH:mm}\n\n" +
                    $"Warning: This will revert the Elo changes for both players.",
                    "Confirm Deletion",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Warning);

                if (result == MessageBoxResult.Yes)
                {
                    await _dataService.DeleteMatchAsync(match.Id);
                    await RefreshAllAsync();
                    // Written after the refresh so it replaces the load summary; the names come
                    // from the match object passed in.
                    StatusMessage = $"Deleted match: {match.WinnerName} vs {match.LoserName}";
                }
            }
            catch (Exception ex)
            {
                StatusMessage = $"Error deleting match: {ex.Message}";
                MessageBox.Show($"Error deleting match: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Cancelling the file dialog leaves everything unchanged. After an import the data is
        /// reloaded before the summary box is shown. The box uses a warning icon whenever the
        /// result reports errors, even when some rows were imported.
        /// </summary>
        private async Task ImportPlayersFromCsvAsync()
        {
            try
            {
                var dialog = new OpenFileDialog
                {
                    Filter = "CSV files (*.csv)|*.csv|All files (*.*)|*.*",
                    Title = "Import Players from CSV",
                    DefaultExt = ".csv"
                };

                if (dialog.ShowDialog() == true)
                {
                    var result = await _importExportService.ImportPlayersFromCsvAsync(dialog.FileName);
                    await RefreshAllAsync();

                    var summary = result.GetSummary();
                    StatusMessage = $"Import completed: {result.SuccessCount} players imported";

                    var messageType = result.HasErrors ? MessageBoxImage.Warning : MessageBoxImage.Information;
                    MessageBox.Show(summary, "Import Players", MessageBoxButton.OK, messageType);
                }
            }
            catch (Exception ex)
            {
                StatusMessage = $"Error importing players: {ex.Message}";
                MessageBox.Show($"Error importing players: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Same flow as the player import: pick a file, import, reload, then a summary whose icon
        /// depends on HasErrors.
        /// </summary>
        private async Task ImportMatchesFromCsvAsync()
        {
            try
            {
                var dialog = new OpenFileDialog
                {
                    Filter = "CSV files (*.csv)|*.csv|All files (*.*)|*.*",
                    Title = "Import Matches from CSV",
                    DefaultExt = ".csv"
                };

                if (dialog.ShowDialog() == true)
                {
                    var result = await _importExportService.ImportMatchesFromCsvAsync(dialog.FileName);
                    await RefreshAllAsync();

                    var summary = result.GetSummary();
                    StatusMessage = $"Import completed: {result.SuccessCount} matches imported";

                    var messageType = result.HasErrors ? MessageBoxImage.Warning : MessageBoxImage.Information;
                    MessageBox.Show(summary, "Import Matches", MessageBoxButton.OK, messageType);
                }
            }
            catch (Exception ex)
            {
                StatusMessage = $"Error importing matches: {ex.Message}";
                MessageBox.Show($"Error importing matches: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Same flow for a workbook; the status line reports the result's success count as matches.
        /// </summary>
        private async Task ImportLeagueRoundsFromExcelAsync()
        {
            try
            {
                var dialog = new OpenFileDialog
                {
                    Filter = "Excel workbooks (*.xlsx;*.xlsm;*.xls)|*.xlsx;*.xlsm;*.xls|All files (*.*)|*.*",
                    Title = "Import League Rounds from Excel",
                    DefaultExt = ".xlsx"
                };

                if (dialog.ShowDialog() == true)
                {
                    var result = await _importExportService.ImportLeagueRoundsFromExcelAsync(dialog.FileName);
                    await RefreshAllAsync();

                    var summary = result.GetSummary();
                    StatusMessage = $"Import completed: {result.SuccessCount} matches imported";

                    var messageType = result.HasErrors ? MessageBoxImage.Warning : MessageBoxImage.Information;
                    MessageBox.Show(summary, "Import League Rounds", MessageBoxButton.OK, messageType);
                }
            }
            catch (Exception ex)
            {
                StatusMessage = $"Error importing league rounds: {ex.Message}";
                MessageBox.Show($"Error importing league rounds: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// No reload follows, since exporting changes no data. The count in the confirmation comes
        /// from the in-memory Players list, not from the written file. The suggested file name
        /// embeds the current date in yyyy-MM-dd form.
        /// </summary>
        private async Task ExportPlayersToCsvAsync()
        {
            try
            {
                var saveFileDialog = new SaveFileDialog
                {
                    Filter = "CSV files (*.csv)|*.csv|All files (*.*)|*.*",
                    Title = "Export Players to CSV",
                    DefaultExt = ".csv",
                    FileName = $"players_{DateTime.Now:yyyy-MM-dd}.csv"
                };

                if (saveFileDialog.ShowDialog() == true)
                {
                    await _importExportService.ExportPlayersToCsvAsync(saveFileDialog.FileName);
                    StatusMessage = $"Players exported to: {saveFileDialog.FileName}";
                    MessageBox.Show($"Successfully exported {Players.Count} players to:\n{saveFileDialog.FileName}",
                        "Export Complete", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                StatusMessage = $"Error exporting players: {ex.Message}";
                MessageBox.Show($"Error exporting players: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Same as the plain player export apart from the service method called and the suggested
        /// file name.
        /// </summary>
        private async Task ExportPlayersEloToCsvAsync()
        {
            try
            {
                var saveFileDialog = new SaveFileDialog
                {
                    Filter = "CSV files (*.csv)|*.csv|All files (*.*)|*.*",
                    Title = "Export Players ELO to CSV",
                    DefaultExt = ".csv",
                    FileName = $"players_elo_{DateTime.Now:yyyy-MM-dd}.csv"
                };

                if (saveFileDialog.ShowDialog() == true)
                {
                    await _importExportService.ExportPlayersEloToCsvAsync(saveFileDialog.FileName);
                    StatusMessage = $"Players ELO exported to: {saveFileDialog.FileName}";
                    MessageBox.Show($"Successfully exported {Players.Count} players to:\n{saveFileDialog.FileName}",
                        "Export Complete", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                StatusMessage = $"Error exporting players Elo: {ex.Message}";
                MessageBox.Show($"Error exporting players Elo: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private async Task ExportMatchesToCsvAsync()
        {
            try
            {
                var saveFileDialog = new SaveFileDialog
                {
                    Filter = "CSV files (*.csv)|*.csv|All files (*.*)|*.*",
                    Title = "Export Matches to CSV",
                    DefaultExt = ".csv",
                    FileName = $"matches_{DateTime.Now:yyyy-MM-dd}.csv"
                };

                if (saveFileDialog.ShowDialog() == true)
                {
                    await _importExportService.ExportMatchesToCsvAsync(saveFileDialog.FileName);
                    // Counted from the data service's current match list rather than from the file
                    // that was written.
                    var matchCount = _dataService.GetAllMatches().Count;
                    StatusMessage = $"Matches exported to: {saveFileDialog.FileName}";
                    MessageBox.Show($"Successfully exported {matchCount} matches to:\n{saveFileDialog.FileName}",
                        "Export Complete", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                StatusMessage = $"Error exporting matches: {ex.Message}";
                MessageBox.Show($"Error exporting matches: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// The service decides where the zip goes and returns its path, which is shown to the user;
        /// no data changes, so no refresh follows.
        /// </summary>
        private async Task CreateBackupAsync()
        {
            try
            {
                var zipPath = await _backupService.CreateZipBackupAsync();
                StatusMessage = $"Backup created: {zipPath}";
                MessageBox.Show($"Backup created successfully:\n{zipPath}", "Backup Created", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                StatusMessage = $"Error creating backup: {ex.Message}";
                MessageBox.Show($"Error creating backup: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Choosing the zip is left to the service. Once it returns without throwing, everything is
        /// reloaded and success is reported.
        /// </summary>
        private async Task RestoreBackupAsync()
        {
            try
            {
                await _backupService.RestoreFromSelectedZipAsync();
                await RefreshAllAsync();
                StatusMessage = "Backup restored successfully";
                MessageBox.Show("Backup restored successfully!", "Restore Complete", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                StatusMessage = $"Error restoring backup: {ex.Message}";
                MessageBox.Show($"Error restoring backup: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// [CallerMemberName] fills in the caller's name when none is given, but every call in this
        /// class passes nameof explicitly. The null-conditional call skips raising when nothing is
        /// subscribed.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
