/*
 * Moves league data between files and the DataService: three importers read players or matches
 * from CSV or from an Excel workbook of match blocks, and three exporters write players, ratings
 * or matches to UTF-8 CSV. Importers do not throw for bad input; each collects counts, messages,
 * warnings and errors in an ImportResult, using a per-line catch for row problems and an outer
 * catch that turns whole-file problems into one fatal error. The workbook importer runs in three
 * passes: it parses every sheet into matches, creates any missing players, then adds the matches,
 * so each match can look up both players. Workbook parsing is split into static helpers that group
 * rows into blocks, read each row's name, result and score, and resolve names for rows that lack
 * them. Exporters instead wrap any failure in an InvalidOperationException that keeps the original
 * exception as its inner exception.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using ClosedXML.Excel;
using League_and_Elo_Tracker.Models;

namespace League_and_Elo_Tracker.Services
{
    /// <summary>
    /// Service for importing and exporting data in various formats (CSV, Excel)
    /// </summary>
    public class ImportExportService
    {
        /// <summary>
        /// Source of existing players and matches and the place where new players and matches are
        /// stored; every import and export in this class goes through it.
        /// </summary>
        private readonly DataService _dataService;

        /// <summary>
        /// Initializes a new instance of ImportExportService
        /// </summary>
        public ImportExportService(DataService dataService)
        {
            // A null service fails here at construction rather than at the first import or export
            // call.
            _dataService = dataService ?? throw new ArgumentNullException(nameof(dataService));
        }

        /// <summary>
        /// Imports players from a CSV file (one player per line)
        /// </summary>
        /// <param name="filePath">Path to the CSV file</param>
        /// <returns>Import result with success/failure counts and messages</returns>
        public async Task<ImportResult> ImportPlayersFromCsvAsync(string filePath)
        {
            // SuccessCount in this method counts only players actually added; skipped and failed
            // lines go to Warnings or Errors instead.
            var result = new ImportResult();

            try
            {
                // A missing file, an empty file and a header-only file all throw inside the try,
                // so the outer catch reports each as one Fatal error entry and the method still
                // returns a result normally.
                if (!File.Exists(filePath))
                    throw new FileNotFoundException($"File not found: {filePath}");

                var lines = await File.ReadAllLinesAsync(filePath);

                if (lines.Length == 0)
                    throw new InvalidOperationException("CSV file is empty");

                // Skip header if present (first line)
                var dataLines = lines.Skip(1).Where(l => !string.IsNullOrWhiteSpace(l)).ToList();

                // The first line is dropped whatever it holds and blank lines are filtered out, so
                // a file holding one name and no header line imports nothing and ends up here.
                if (dataLines.Count == 0)
                    throw new InvalidOperationException("No data found in CSV file (only header)");

                // The player list is read once before the loop and used only for the duplicate
                // check below.
                var existingPlayers = _dataService.GetAllPlayers();

                foreach (var line in dataLines)
                {
                    try
                    {
                        // The whole trimmed line is the name; it is not split on commas, so a line
                        // such as 'Alice,1500' is imported as that full text.
                        string playerName = line.Trim();

                        if (string.IsNullOrWhiteSpace(playerName))
                        {
                            result.Errors.Add("Line skipped: Empty player name");
                            continue;
                        }

                        // A one-character name such as 'A' is rejected; two characters after
                        // trimming is the minimum accepted.
                        if (playerName.Length < 2)
                        {
                            result.Errors.Add($"Line skipped: '{playerName}' - Name too short (minimum 2 characters)");
                            continue;
                        }

                        // Check for duplicates
                        if (existingPlayers.Any(p => string.Equals(p.Name, playerName, StringComparison.OrdinalIgnoreCase)))
                        {
                            // The comparison ignores case, so 'alice' is skipped when 'Alice'
                            // already exists.
                            result.Warnings.Add($"Player '{playerName}' already exists - skipped");
                            continue;
                        }

                        // Any exception from storing the player is caught by the per-line handler
                        // below, so later lines are still processed.
                        await _dataService.AddPlayerAsync(playerName);
                        result.SuccessCount++;
                        result.SuccessMessages.Add($"Added player: {playerName}");
                    }
                    catch (Exception ex)
                    {
                        result.Errors.Add($"Error processing line '{line}': {ex.Message}");
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached for the file-level checks and for reading the file; problems with single
                // lines are caught inside the loop.
                result.Errors.Add($"Fatal error: {ex.Message}");
            }

            return result;
        }

        /// <summary>
        /// Imports completed league matches from the block layout used in files like the provided league round workbook.
        /// </summary>
        /// <param name="filePath">Path to the .xlsx file</param>
        /// <returns>Import result with success/failure counts and messages</returns>
        public async Task<ImportResult> ImportLeagueRoundsFromExcelAsync(string filePath)
        {
            // SuccessCount here counts added matches only; players created on the way appear in
            // SuccessMessages but not in the count.
            var result = new ImportResult();

            try
            {
                if (!File.Exists(filePath))
                    throw new FileNotFoundException($"File not found: {filePath}");

                using var workbook = new XLWorkbook(filePath);
                // Sheets whose used range is null are ignored; the rest are processed in workbook
                // order.
                var sheets = workbook.Worksheets.Where(ws => ws.RangeUsed() != null).ToList();
                if (sheets.Count == 0)
                    throw new InvalidOperationException("Workbook contains no data sheets");

                // First pass: collects parsed matches and every winner and loser name, with the
                // name set ignoring case so 'Bob' and 'BOB' lead to one player.
                var importedMatches = new List<WorkbookMatch>();
                var seenNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                // Shared across all sheets, so numbering continues from one sheet to the next:
                // with two matches on the first sheet, the first match on the second sheet gets
                // the creation day plus 2 minutes.
                int syntheticTimeOffset = 0;

                foreach (var sheet in sheets)
                {
                    var blocks = GetMatchBlocks(sheet);
                    foreach (var block in blocks)
                    {
                        // Blocks that do not parse into a named Win/Loss pair or two named Draw
                        // rows are skipped without any message.
                        if (!TryParseMatchBlock(block, sheet.Name, out var parsedMatch))
                            continue;

                        // This source file does not include real historical dates; preserve workbook order by
                        // assigning a synthetic timestamp that moves forward one minute per parsed match from
                        // the workbook's creation day, so importing it again on a later day gives the same times.
                        parsedMatch.MatchDate = workbook.Properties.Created.Date.AddMinutes(syntheticTimeOffset++);

                        importedMatches.Add(parsedMatch);
                        seenNames.Add(parsedMatch.WinnerName);
                        seenNames.Add(parsedMatch.LoserName);
                    }
                }

                if (importedMatches.Count == 0)
                    throw new InvalidOperationException("No valid matches were found in the workbook");

                // Added once per run whenever at least one match was parsed.
                result.Warnings.Add("Workbook did not include match dates, so synthetic timestamps were assigned to preserve round order");

                var existingPlayers = _dataService.GetAllPlayers().ToList();
                var playerLookup = existingPlayers.ToDictionary(player => player.Name, StringComparer.OrdinalIgnoreCase);

                // Second pass: missing players are created in case-insensitive alphabetical order
                // before any match is added, so the lookup in the third pass can find both sides
                // of every match.
                foreach (var playerName in seenNames.OrderBy(name => name, StringComparer.OrdinalIgnoreCase))
                {
                    if (playerLookup.ContainsKey(playerName))
                    {
                        result.Warnings.Add($"Player '{playerName}' already exists - skipped");
                        continue;
                    }

                    var createdPlayer = await _dataService.AddPlayerAsync(playerName);
                    // Keyed by the name the service returns, while later lookups use workbook
                    // names; the dictionary's case-insensitive comparer lets them meet when they
                    // differ only in case.
                    playerLookup[createdPlayer.Name] = createdPlayer;
                    result.SuccessMessages.Add($"Added player: {playerName}");
                }

                // Third pass: matches are added in parse order, so their synthetic times rise in
                // the same order as the workbook rows.
                var existingMatches = _dataService.GetAllMatches().ToList();
                foreach (var workbookMatch in importedMatches)
                {
                    // A block can resolve both sides to the same name, for example when only one
                    // row in it carries a name; such matches are reported and not stored.
                    if (workbookMatch.WinnerName.Equals(workbookMatch.LoserName, StringComparison.OrdinalIgnoreCase))
                    {
                        result.Warnings.Add($"Skipped invalid self-match on {workbookMatch.SheetName} row {workbookMatch.StartRow}: {workbookMatch.WinnerName}");
                        continue;
                    }

                    // Check for duplicate matches (same players, scores, and date within 1 minute of synthetic timing)
                    bool isDuplicate = existingMatches.Any(match =>
                        match.Player1Name.Equals(workbookMatch.WinnerName, StringComparison.OrdinalIgnoreCase) &&
                        match.Player2Name.Equals(workbookMatch.LoserName, StringComparison.OrdinalIgnoreCase) &&
                        match.Player1Score == workbookMatch.WinnerScore &&
                        match.Player2Score == workbookMatch.LoserScore &&
                        Math.Abs((match.MatchDate - workbookMatch.MatchDate).TotalMinutes) < 1);

                    // A stored match counts as a repeat only if both names match ignoring case,
                    // both scores agree and its time is under one minute away; consecutive
                    // workbook matches are exactly one minute apart, so they never match each
                    // other on time.
                    if (isDuplicate)
                    {
                        result.Warnings.Add($"Duplicate match skipped: {workbookMatch.WinnerName} vs {workbookMatch.LoserName} ({workbookMatch.WinnerScore}-{workbookMatch.LoserScore})");
                        continue;
                    }

                    // Both names were either found or created in the second pass; this branch
                    // records an error if a lookup still fails.
                    if (!playerLookup.TryGetValue(workbookMatch.WinnerName, out var player1) ||
                        !playerLookup.TryGetValue(workbookMatch.LoserName, out var player2))
                    {
                        result.Errors.Add($"Match skipped: '{workbookMatch.WinnerName}' vs '{workbookMatch.LoserName}' could not be matched to imported players");
                        continue;
                    }

                    await _dataService.AddMatchAsync(player1.Id, player2.Id, workbookMatch.WinnerScore, workbookMatch.LoserScore, workbookMatch.MatchDate);
                    // The newest stored match is appended to the local list so later workbook
                    // matches in this run are also checked against it.
                    existingMatches.Add(_dataService.GetAllMatches().Last());
                    result.SuccessCount++;
                    result.SuccessMessages.Add($"Added match: {workbookMatch.WinnerName} defeated {workbookMatch.LoserName} ({workbookMatch.WinnerScore}-{workbookMatch.LoserScore}) from {workbookMatch.SheetName}");
                }
            }
            catch (Exception ex)
            {
                // Covers workbook-level failures such as an unreadable file or no parsable
                // matches; players and matches added before such a failure are not undone by this
                // method.
                result.Errors.Add($"Fatal error: {ex.Message}");
            }

            return result;
        }

        /// <summary>
        /// Imports matches from a CSV file
        /// Expected format: Player1Name,Player2Name,Score1,Score2,[Date (optional)]
        /// </summary>
        /// <param name="filePath">Path to the CSV file</param>
        /// <returns>Import result with success/failure counts and messages</returns>
        public async Task<ImportResult> ImportMatchesFromCsvAsync(string filePath)
        {
            // Players are never created here; both names in a row must already exist, matched
            // ignoring case.
            var result = new ImportResult();

            try
            {
                if (!File.Exists(filePath))
                    throw new FileNotFoundException($"File not found: {filePath}");

                var lines = await File.ReadAllLinesAsync(filePath);

                if (lines.Length == 0)
                    throw new InvalidOperationException("CSV file is empty");

                // Skip header if present (first line)
                var dataLines = lines.Skip(1).Where(l => !string.IsNullOrWhiteSpace(l)).ToList();

                // As with the player import, the first line is always dropped and blank lines are
                // ignored.
                if (dataLines.Count == 0)
                    throw new InvalidOperationException("No data found in CSV file (only header)");

                // Both lists are read once before the loop and reused for every line.
                var players = _dataService.GetAllPlayers();
                var existingMatches = _dataService.GetAllMatches();

                foreach (var line in dataLines)
                {
                    try
                    {
                        // Fields are split on every comma with no quote handling, so a quoted name
                        // containing a comma spreads over two columns; columns after the fifth are
                        // ignored.
                        var parts = line.Split(',');

                        if (parts.Length < 4)
                        {
                            result.Errors.Add($"Line skipped: '{line}' - Invalid format (need at least 4 columns)");
                            continue;
                        }

                        string winnerName = parts[0].Trim();
                        string loserName = parts[1].Trim();
                        string winnerScoreStr = parts[2].Trim();
                        string loserScoreStr = parts[3].Trim();
                        // The fifth column is optional; when it is missing the date stays empty
                        // and the current time is used below.
                        string dateStr = parts.Length > 4 ? parts[4].Trim() : string.Empty;

                        // Find winner
                        var winner = players.FirstOrDefault(p => 
                            string.Equals(p.Name, winnerName, StringComparison.OrdinalIgnoreCase));

                        if (winner == null)
                        {
                            result.Errors.Add($"Line skipped: Winner '{winnerName}' not found in player list");
                            continue;
                        }

                        // Find loser
                        var loser = players.FirstOrDefault(p => 
                            string.Equals(p.Name, loserName, StringComparison.OrdinalIgnoreCase));

                        if (loser == null)
                        {
                            result.Errors.Add($"Line skipped: Loser '{loserName}' not found in player list");
                            continue;
                        }

                        // Both names resolved to one player, as in a row 'Alice,alice,3,1'.
                        if (winner.Id == loser.Id)
                        {
                            result.Errors.Add($"Line skipped: Winner and loser cannot be the same player");
                            continue;
                        }

                        // Parse scores
                        if (!int.TryParse(winnerScoreStr, out int winnerScore) || winnerScore < 0)
                        {
                            // Scores must parse as integers under the current culture and be zero
                            // or more; '-1' and '2.5' both land in one of these two branches.
                            result.Errors.Add($"Line skipped: Invalid winner score '{winnerScoreStr}' (must be non-negative)");
                            continue;
                        }

                        if (!int.TryParse(loserScoreStr, out int loserScore) || loserScore < 0)
                        {
                            result.Errors.Add($"Line skipped: Invalid loser score '{loserScoreStr}' (must be non-negative)");
                            continue;
                        }

                        // The higher score wins, so a row whose second score is higher is stored swapped.
                        if (loserScore > winnerScore)
                        {
                            (winner, loser, winnerName, loserName) = (loser, winner, loserName, winnerName);
                            (winnerScore, loserScore) = (loserScore, winnerScore);
                        }

                        // Parse date
                        DateTime matchDate = DateTime.Now;
                        // An empty date column keeps the current time; a non-empty one is parsed
                        // with the current culture's date rules.
                        if (!string.IsNullOrWhiteSpace(dateStr))
                        {
                            if (!DateTime.TryParse(dateStr, out matchDate))
                            {
                                result.Warnings.Add($"Invalid date '{dateStr}' - using current date instead");
                                // A failed TryParse leaves matchDate at DateTime.MinValue, so the
                                // current time has to be set again here.
                                matchDate = DateTime.Now;
                            }
                        }

                        // Check for duplicate matches (same players, scores, and date within 1 minute)
                        bool isDuplicate = existingMatches.Any(m =>
                            m.WinnerName.Equals(winnerName, StringComparison.OrdinalIgnoreCase) &&
                            m.LoserName.Equals(loserName, StringComparison.OrdinalIgnoreCase) &&
                            m.WinnerScore == winnerScore &&
                            m.LoserScore == loserScore &&
                            Math.Abs((m.MatchDate - matchDate).TotalMinutes) < 1);

                        // The check runs after the swap, so it compares the same winner and loser
                        // order that is about to be stored.
                        if (isDuplicate)
                        {
                            result.Warnings.Add($"Duplicate match skipped: {winnerName} vs {loserName} ({winnerScore}-{loserScore}) on {matchDate:yyyy-MM-dd}");
                            continue;
                        }

                        // After the swap above, a row 'Alice,Bob,1,3' is stored as Bob beating
                        // Alice 3-1, while equal scores keep the file's order.
                        await _dataService.AddMatchAsync(winner.Id, loser.Id, winnerScore, loserScore, matchDate);
                        result.SuccessCount++;
                        
                        // Equal scores such as 2-2 are stored like any other row; only the wording
                        // of the message changes.
                        string winnerDisplay = winnerScore == loserScore ? "drew with" : "defeated";
                        result.SuccessMessages.Add($"Added match: {winnerName} {winnerDisplay} {loserName} ({winnerScore}-{loserScore}) on {matchDate:yyyy-MM-dd}");
                    }
                    catch (Exception ex)
                    {
                        // Any exception for one line, including one raised by AddMatchAsync, is
                        // recorded and the loop moves on to the next line.
                        result.Errors.Add($"Error processing line '{line}': {ex.Message}");
                    }
                }
            }
            catch (Exception ex)
            {
                result.Errors.Add($"Fatal error: {ex.Message}");
            }

            return result;
        }

        /// <summary>
        /// Exports all players to a CSV file
        /// </summary>
        /// <param name="filePath">Path where CSV will be saved</param>
        public async Task ExportPlayersToCsvAsync(string filePath)
        {
            try
            {
                // The highest current rating comes first in the file.
                var players = _dataService.GetAllPlayers().OrderByDescending(p => p.CurrentElo).ToList();

                var csvContent = new StringBuilder();
                csvContent.AppendLine("Name,CurrentElo,HighestElo,LowestElo,Wins,Draws,Losses,TotalMatches,WinPercentage");

                foreach (var player in players)
                {
                    // Invariant culture writes numbers such as the win percentage with a dot, and
                    // F2 rounds it to two decimals, so 66.666 becomes 66.67.
                    csvContent.AppendLine(CultureInfo.InvariantCulture, $"{EscapeCsvField(player.Name)},{player.CurrentElo}," +
                                        $"{player.HighestElo},{player.LowestElo},{player.Wins},{player.Draws}," +
                                        $"{player.Losses},{player.TotalMatches},{player.WinPercentage:F2}");
                }

                // WriteAllTextAsync replaces any existing file at the path.
                await File.WriteAllTextAsync(filePath, csvContent.ToString(), Encoding.UTF8);
            }
            catch (Exception ex)
            {
                // Unlike the importers, exporters report failure by throwing; the message gets a
                // prefix and the original exception is kept as InnerException.
                throw new InvalidOperationException($"Error exporting players: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Exports players and their Elo ratings to a CSV file
        /// </summary>
        /// <param name="filePath">Path where CSV will be saved</param>
        public async Task ExportPlayersEloToCsvAsync(string filePath)
        {
            try
            {
                // Same ordering as the full player export, but only the name and current rating
                // are written.
                var players = _dataService.GetAllPlayers().OrderByDescending(p => p.CurrentElo).ToList();

                var csvContent = new StringBuilder();
                csvContent.AppendLine("Name,CurrentElo");

                foreach (var player in players)
                {
                    csvContent.AppendLine($"{EscapeCsvField(player.Name)},{player.CurrentElo}");
                }

                await File.WriteAllTextAsync(filePath, csvContent.ToString(), Encoding.UTF8);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Error exporting players Elo: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Exports all matches to a CSV file
        /// </summary>
        /// <param name="filePath">Path where CSV will be saved</param>
        public async Task ExportMatchesToCsvAsync(string filePath)
        {
            try
            {
                // The newest match comes first in the file.
                var matches = _dataService.GetAllMatches().OrderByDescending(m => m.MatchDate).ToList();

                var csvContent = new StringBuilder();
                csvContent.AppendLine("MatchId,MatchDate,Player1Name,Player2Name,Player1Score,Player2Score,IsDraw,Player1EloChange,Player2EloChange,Player1NewElo,Player2NewElo");

                foreach (var match in matches)
                {
                    // Dates are written as 'yyyy-MM-dd HH:mm:ss' and IsDraw as True or False;
                    // names are escaped so that a comma in a name cannot shift the later columns.
                    csvContent.AppendLine(CultureInfo.InvariantCulture, $"{match.Id},{match.MatchDate:yyyy-MM-dd HH:mm:ss},{EscapeCsvField(match.Player1Name)},{EscapeCsvField(match.Player2Name)}," +
                                        $"{match.Player1Score},{match.Player2Score},{match.IsDraw},{match.Player1EloChange}," +
                                        $"{match.Player2EloChange},{match.Player1NewElo},{match.Player2NewElo}");
                }

                await File.WriteAllTextAsync(filePath, csvContent.ToString(), Encoding.UTF8);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Error exporting matches: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Escapes a CSV field by wrapping in quotes if it contains comma or quote
        /// </summary>
        private string EscapeCsvField(string field)
        {
            // Null and empty both become an empty field.
            if (string.IsNullOrEmpty(field))
                return string.Empty;

            // A field with a comma, quote or line break is wrapped in quotes with inner quotes
            // doubled, so Ann "AJ" Lee becomes "Ann ""AJ"" Lee"; other text is returned unchanged.
            if (field.Contains(',') || field.Contains('"') || field.Contains('\n') || field.Contains('\r'))
            {
                return $"\"{field.Replace("\"", "\"\"")}\"";
            }

            return field;
        }

        /// <summary>
        /// Groups a sheet's rows into match blocks: rows are taken in row order, blank rows are
        /// skipped without ending a block, and a row whose first non-blank cell is an integer
        /// closes the current block and opens a new one. For example, rows 1 'Round 1', 2 '1 Alice
        /// Win 3', 3 'Bob Loss 0' and 4 '2 Carl Win' give blocks {1}, {2,3} and {4}, because row 1
        /// starts a block of its own.
        /// </summary>
        private static List<List<IXLRow>> GetMatchBlocks(IXLWorksheet sheet)
        {
            var rows = sheet.RowsUsed().OrderBy(row => row.RowNumber()).ToList();
            var blocks = new List<List<IXLRow>>();
            List<IXLRow>? currentBlock = null;

            foreach (var row in rows)
            {
                if (IsBlankRow(row))
                    continue;

                // The null check means the very first non-blank row never closes an empty block,
                // even when it starts with an integer.
                if (currentBlock != null && StartsNewMatch(row))
                {
                    blocks.Add(currentBlock);
                    currentBlock = new List<IXLRow>();
                }

                currentBlock ??= new List<IXLRow>();
                currentBlock.Add(row);
            }

            // Adds the last open block, which no later numbered row closed.
            if (currentBlock != null && currentBlock.Count > 0)
                blocks.Add(currentBlock);

            return blocks;
        }

        /// <summary>
        /// Turns one block into a match, returning false when it cannot. Rows with no used cells
        /// are dropped and at least two must remain. Two or more Draw rows take priority and the
        /// first two are used; otherwise the first Win row and the first Loss row are used. Missing
        /// scores default to 1-1 for a draw and 3-0 for a win.
        /// </summary>
        private static bool TryParseMatchBlock(List<IXLRow> block, string sheetName, out WorkbookMatch workbookMatch)
        {
            workbookMatch = null!;

            var parsedRows = block
                .Select(BuildRowInfo)
                .Where(info => info.HasAnyData)
                .ToList();

            // A single-row block, such as a lone title or heading row, never yields a match.
            if (parsedRows.Count < 2)
                return false;

            var drawRows = parsedRows.Where(info => info.Result == "Draw").ToList();
            if (drawRows.Count >= 2)
            {
                var firstDraw = drawRows[0];
                var secondDraw = drawRows[1];
                // With preferFirst true the first side takes the earliest suitable named row and
                // the second side the latest, so when the draw rows lack names the two sides are
                // drawn from opposite ends of the block.
                var drawPlayer1 = GetResolvedName(firstDraw, parsedRows, true);
                var drawPlayer2 = GetResolvedName(secondDraw, parsedRows, false);

                if (string.IsNullOrWhiteSpace(drawPlayer1) || string.IsNullOrWhiteSpace(drawPlayer2))
                    return false;

                workbookMatch = new WorkbookMatch
                {
                    SheetName = sheetName,
                    StartRow = block[0].RowNumber(),
                    WinnerName = drawPlayer1,
                    LoserName = drawPlayer2,
                    WinnerScore = firstDraw.Score ?? 1,
                    LoserScore = secondDraw.Score ?? 1,
                    IsDraw = true
                };
                return true;
            }

            // Reached only without two Draw rows; a block with one Draw row and no Win and Loss
            // rows fails the null check below.
            var winner = parsedRows.FirstOrDefault(info => info.Result == "Win");
            var loser = parsedRows.FirstOrDefault(info => info.Result == "Loss");

            if (winner == null || loser == null)
                return false;

            // The winner is resolved toward the first named row and the loser toward the last, as
            // in the draw case.
            var winnerName = GetResolvedName(winner, parsedRows, true);
            var loserName = GetResolvedName(loser, parsedRows, false);
            if (string.IsNullOrWhiteSpace(winnerName) || string.IsNullOrWhiteSpace(loserName))
                return false;

            workbookMatch = new WorkbookMatch
            {
                SheetName = sheetName,
                StartRow = block[0].RowNumber(),
                WinnerName = winnerName,
                LoserName = loserName,
                WinnerScore = winner.Score ?? 3,
                LoserScore = loser.Score ?? 0,
                IsDraw = false
            };
            return true;
        }

        /// <summary>
        /// Reads one row into a RowInfo by scanning its cells left to right. Any Win, Loss or Draw
        /// cell sets the result, with a later one replacing an earlier one; the name is the first
        /// other cell that is not an integer. For example, cells '1', 'Alice', 'Win' and '3' give
        /// the name Alice, the result Win and the score 3.
        /// </summary>
        private static RowInfo BuildRowInfo(IXLRow row)
        {
            string name = null!;
            string result = null!;
            int? resultScore = null;

            var cells = row.CellsUsed().OrderBy(cell => cell.Address.ColumnNumber).ToList();
            foreach (var cell in cells)
            {
                var rawValue = cell.GetString().Trim();
                if (string.IsNullOrWhiteSpace(rawValue))
                    continue;

                if (IsResultValue(rawValue))
                {
                    result = NormalizeResult(rawValue)!;
                    continue;
                }

                // Integers are excluded here so that a leading match number or a score is not
                // taken as the name.
                if (name == null && !int.TryParse(rawValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out _))
                {
                    name = rawValue;
                }
            }

            // The score search starts from the first result cell; IsResultValue trims, so ' win '
            // also counts.
            var resultCell = cells.FirstOrDefault(cell => IsResultValue(cell.GetString()));
            if (resultCell != null)
            {
                // Prefers the first integer to the right of the result, so in '1, Alice, Win, 3'
                // the score is 3 rather than the leading 1.
                foreach (var candidate in cells.Where(cell => cell.Address.ColumnNumber > resultCell.Address.ColumnNumber))
                {
                    if (int.TryParse(candidate.GetString().Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int candidateScore))
                    {
                        resultScore = candidateScore;
                        break;
                    }
                }
            }

            // With no integer after the result, or no result at all, the first integer anywhere in
            // the row is used; a row with no integer keeps a null score and the caller's defaults
            // apply.
            if (!resultScore.HasValue)
            {
                foreach (var candidate in cells)
                {
                    if (int.TryParse(candidate.GetString().Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int candidateScore))
                    {
                        resultScore = candidateScore;
                        break;
                    }
                }
            }

            return new RowInfo
            {
                RowNumber = row.RowNumber(),
                Name = name,
                Result = result,
                Score = resultScore,
                HasAnyData = cells.Count > 0
            };
        }

        /// <summary>
        /// Returns the row's own name if it has one; otherwise it borrows one from a named row in
        /// the block. With preferFirst it takes the first named row at or after this row and falls
        /// back to the first named row anywhere; without it, the last named row at or after,
        /// falling back to the last anywhere. For rows 10 '1 Alice Win 3', 11 'Bob' and 12 'Loss',
        /// the loss row resolves to Bob: no named row is at or after row 12, so the last named row,
        /// 11, is used. With no named row at all it returns null, which callers reject.
        /// </summary>
        private static string GetResolvedName(RowInfo rowInfo, List<RowInfo> blockRows, bool preferFirst)
        {
            if (!string.IsNullOrWhiteSpace(rowInfo.Name))
                return rowInfo.Name;

            if (preferFirst)
                return blockRows.FirstOrDefault(info => !string.IsNullOrWhiteSpace(info.Name) && info.RowNumber >= rowInfo.RowNumber)?.Name
                    ?? blockRows.FirstOrDefault(info => !string.IsNullOrWhiteSpace(info.Name))?.Name
                    ?? null!;

            return blockRows.LastOrDefault(info => !string.IsNullOrWhiteSpace(info.Name) && info.RowNumber >= rowInfo.RowNumber)?.Name
                ?? blockRows.LastOrDefault(info => !string.IsNullOrWhiteSpace(info.Name))?.Name
                ?? null!;
        }

        /// <summary>
        /// A row counts as blank when none of its used cells holds non-whitespace text, so cells
        /// holding only spaces do not count as content.
        /// </summary>
        private static bool IsBlankRow(IXLRow row)
        {
            return !row.CellsUsed().Any(cell => !string.IsNullOrWhiteSpace(cell.GetString()));
        }

        /// <summary>
        /// Decides from the leftmost non-blank cell only: true when that cell is an
        /// invariant-culture integer such as '12', false for text or for a row with no non-blank
        /// cell.
        /// </summary>
        private static bool StartsNewMatch(IXLRow row)
        {
            foreach (var cell in row.CellsUsed().OrderBy(cell => cell.Address.ColumnNumber))
            {
                var value = cell.GetString().Trim();
                if (string.IsNullOrWhiteSpace(value))
                    continue;

                return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out _);
            }

            return false;
        }

        /// <summary>
        /// Matches the three result words ignoring case and surrounding whitespace.
        /// </summary>
        private static bool IsResultValue(string value)
        {
            return string.Equals(value.Trim(), "Win", StringComparison.OrdinalIgnoreCase)
                || string.Equals(value.Trim(), "Loss", StringComparison.OrdinalIgnoreCase)
                || string.Equals(value.Trim(), "Draw", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Maps a result word to fixed casing so TryParseMatchBlock can compare with plain equality
        /// against 'Win', 'Loss' and 'Draw'; any other text gives null.
        /// </summary>
        private static string? NormalizeResult(string value)
        {
            if (string.Equals(value.Trim(), "Win", StringComparison.OrdinalIgnoreCase))
                return "Win";
            if (string.Equals(value.Trim(), "Loss", StringComparison.OrdinalIgnoreCase))
                return "Loss";
            if (string.Equals(value.Trim(), "Draw", StringComparison.OrdinalIgnoreCase))
                return "Draw";

            return null;
        }
    }

}
