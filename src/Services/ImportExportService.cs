/*
 * Turns CSV text and ClosedXML workbooks into player and match records through DataService, and
 * turns stored players and matches back into CSV text. Each import reads the whole source first
 * and parses it into intermediate matches. It then calls DataService once per new player or match
 * and records every outcome in an ImportResult instead of throwing, so even a missing file comes
 * back as a "Fatal error" entry. The workbook path splits sheets into row blocks, adds all unknown
 * players before any match, and stamps matches with minute offsets from the day the workbook was
 * created. The CSV match path orders its rows by date before storing them. Exports build the whole
 * file in memory and rethrow failures with context.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using ClosedXML.Excel;

namespace League_and_Elo_Tracker.Services
{
    /// <summary>
    /// The only instance state is the DataService; the format tables and parsing helpers are
    /// static, and each import reads the current players and matches when it starts.
    /// </summary>
    public class ImportExportService
    {
        /// <summary>
        /// Date-with-time layouts, tried only after every DateOnlyFormats layout fails; a value
        /// that matches one of these keeps its time unless that time is exactly midnight.
        /// </summary>
        private static readonly string[] DateTimeFormats =
        {
            "yyyy-MM-dd HH:mm:ss",
            "yyyy-MM-dd HH:mm",
            "yyyy-MM-ddTHH:mm:ss",
            "yyyy-MM-ddTHH:mm"
        };

        /// <summary>
        /// Tried first and in this order, so month-first slash layouts win over day-first ones: a
        /// slash date starting 05/06 reads as month 5, day 6, while one starting 25/06 fails MM/dd
        /// and falls through to dd/MM as day 25, month 6. A value matched here always counts as
        /// date-only.
        /// </summary>
        private static readonly string[] DateOnlyFormats =
        {
            "yyyy-MM-dd",
            "yyyy/MM/dd",
            "dd-MM-yyyy",
            "d-M-yyyy",
            "MM/dd/yyyy",
            "M/d/yyyy",
            "dd/MM/yyyy",
            "d/M/yyyy",
            "dd.MM.yyyy",
            "d.M.yyyy"
        };

        /// <summary>
        /// Source of all players and matches and the only place new ones are stored; the
        /// constructor rejects null, so the methods use it unchecked.
        /// </summary>
        private readonly DataService _dataService;

        public ImportExportService(DataService dataService)
        {
            _dataService = dataService ?? throw new ArgumentNullException(nameof(dataService));
        }

        /// <summary>
        /// Import players from CSV file
        /// Format: Name (simple one-column format)
        /// </summary>
        public async Task<ImportResult> ImportPlayersFromCsvAsync(string filePath)
        {
            // Every outcome ends up in this object; the outer catch turns the thrown checks below
            // into a single "Fatal error" entry, so callers always get a result back.
            var result = new ImportResult();

            try
            {
                if (!File.Exists(filePath))
                {
                    throw new FileNotFoundException($"File not found: {filePath}");
                }

                var lines = await File.ReadAllLinesAsync(filePath);
                if (lines.Length == 0)
                {
                    throw new InvalidOperationException("CSV file is empty");
                }

                // Skip header
                var dataLines = lines.Skip(1).Where(l => !string.IsNullOrWhiteSpace(l)).ToList();
                // A file holding only a header, or a header followed by blank lines, stops here.
                if (dataLines.Count == 0)
                {
                    throw new InvalidOperationException("No data found in CSV file (only header)");
                }

                // Fetched once before the loop; each name is checked against this list ignoring
                // case, so "ABC" is skipped when "abc" is stored.
                var existingPlayers = _dataService.GetAllPlayers();

                foreach (var line in dataLines)
                {
                    try
                    {
                        // The whole trimmed line is the name; no CSV splitting is done, so commas
                        // or quotes stay in the name.
                        var playerName = line.Trim();
                        
                        if (string.IsNullOrWhiteSpace(playerName))
                        {
                            result.Errors.Add("Line skipped: Empty player name");
                            continue;
                        }

                        // A one-character name such as "A" is rejected; two characters is the
                        // shortest accepted.
                        if (playerName.Length < 2)
                        {
                            result.Errors.Add($"Line skipped: '{playerName}' - Name too short (minimum 2 characters)");
                            continue;
                        }

                        // Check if player already exists
                        if (existingPlayers.Any(p => string.Equals(p.Name, playerName, StringComparison.OrdinalIgnoreCase)))
                        {
                            result.Warnings.Add($"Player '{playerName}' already exists - skipped");
                            continue;
                        }

                        // Add the new player
                        await _dataService.AddPlayerAsync(playerName);
                        result.SuccessCount++;
                        result.SuccessMessages.Add($"Added player: {playerName}");
                    }
                    catch (Exception ex)
                    {
                        // A failure on one line, for example from AddPlayerAsync, is recorded and
                        // the loop continues with the next line.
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
        /// Reads a workbook laid out as match blocks, one or more rows per player, with Win, Loss
        /// or Draw cells and optional scores. The steps run in a fixed order: parse every sheet
        /// into matches, add each unknown player once, then add the matches, skipping self-matches
        /// and ones already stored. Players are added even when none of their matches end up
        /// stored.
        /// </summary>
        public async Task<ImportResult> ImportLeagueRoundsFromExcelAsync(string filePath)
        {
            var result = new ImportResult();

            try
            {
                if (!File.Exists(filePath))
                {
                    throw new FileNotFoundException($"File not found: {filePath}");
                }

                // The using declaration disposes the workbook when the method exits, including
                // through the catch.
                using var workbook = new XLWorkbook(filePath);
                // Sheets with no used range are dropped; the rest are read in workbook order,
                // which together with block order sets the timestamps below.
                var worksheets = workbook.Worksheets.Where(ws => ws.RangeUsed() != null).ToList();
                if (worksheets.Count == 0)
                {
                    throw new InvalidOperationException("Workbook contains no data sheets");
                }

                var importedMatches = new List<WorkbookMatch>();
                // Case-insensitive, so a player written "ABC" in one block and "abc" in another is
                // added once, under the first spelling seen.
                var playerNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                // Counts accepted blocks across all sheets, giving each match its own minute.
                int syntheticTimeOffset = 0;

                foreach (var sheet in worksheets)
                {
                    foreach (var block in GetMatchBlocks(sheet))
                    {
                        if (!TryParseMatchBlock(block, sheet.Name, out var workbookMatch))
                        {
                            continue;
                        }

                        // Each accepted match is timed at midnight of the workbook's creation day
                        // plus its running index: the first at 00:00, the fifth at 00:04. Later
                        // blocks therefore sort after earlier ones, and importing the same
                        // workbook again on any day reproduces the same times, which lets the
                        // duplicate check below recognise them.
                        workbookMatch.MatchDate = workbook.Properties.Created.Date.AddMinutes(syntheticTimeOffset++);
                        importedMatches.Add(workbookMatch);
                        playerNames.Add(workbookMatch.WinnerName);
                        playerNames.Add(workbookMatch.LoserName);
                    }
                }

                if (importedMatches.Count == 0)
                {
                    throw new InvalidOperationException("No valid matches were found in the workbook");
                }

                // Added once whenever any block parsed, whether or not a match is later stored.
                result.Warnings.Add("Workbook did not include match dates, so synthetic timestamps were assigned to preserve round order");

                var existingPlayers = _dataService.GetAllPlayers().ToList();
                // Keyed by name ignoring case; two stored players whose names differ only in case
                // make ToDictionary throw, ending the import as a fatal error before this method
                // has added anything.
                var playerLookup = existingPlayers.ToDictionary(player => player.Name, StringComparer.OrdinalIgnoreCase);

                // Players are created in case-insensitive alphabetical order, not in the order
                // they appear in the sheets.
                foreach (var playerName in playerNames.OrderBy(name => name, StringComparer.OrdinalIgnoreCase))
                {
                    if (playerLookup.ContainsKey(playerName))
                    {
                        result.Warnings.Add($"Player '{playerName}' already exists - skipped");
                        continue;
                    }

                    var addedPlayer = await _dataService.AddPlayerAsync(playerName);
                    // Keyed by the name DataService returns, so the match loop finds new players
                    // the same way as existing ones.
                    playerLookup[addedPlayer.Name] = addedPlayer;
                    result.SuccessMessages.Add($"Added player: {playerName}");
                }

                // A list copy that grows with each match stored below, so later duplicate checks
                // in this run see those matches too.
                var existingMatches = _dataService.GetAllMatches().ToList();

                foreach (var workbookMatch in importedMatches)
                {
                    // A block whose two resolved names are equal ignoring case is reported with
                    // its sheet and first row number and not stored.
                    if (workbookMatch.WinnerName.Equals(workbookMatch.LoserName, StringComparison.OrdinalIgnoreCase))
                    {
                        result.Warnings.Add($"Skipped invalid self-match on {workbookMatch.SheetName} row {workbookMatch.StartRow}: {workbookMatch.WinnerName}");
                        continue;
                    }

                    // A stored match counts as the same when its Player1 and Player2 names equal
                    // the winner and loser ignoring case, both scores match exactly and the times
                    // are under one minute apart; the same pairing with the players reversed is
                    // not a duplicate.
                    var isDuplicate = existingMatches.Any(match =>
                        match.Player1Name.Equals(workbookMatch.WinnerName, StringComparison.OrdinalIgnoreCase) &&
                        match.Player2Name.Equals(workbookMatch.LoserName, StringComparison.OrdinalIgnoreCase) &&
                        match.Player1Score == workbookMatch.WinnerScore &&
                        match.Player2Score == workbookMatch.LoserScore &&
                        Math.Abs((match.MatchDate - workbookMatch.MatchDate).TotalMinutes) < 1);

                    if (isDuplicate)
                    {
                        result.Warnings.Add($"Duplicate match skipped: {workbookMatch.WinnerName} vs {workbookMatch.LoserName} ({workbookMatch.WinnerScore}-{workbookMatch.LoserScore})");
                        continue;
                    }

                    // Both names normally resolve because each was put into playerLookup above; a
                    // miss is reported as an error for this match only.
                    if (!playerLookup.TryGetValue(workbookMatch.WinnerName, out var winner) ||
                        !playerLookup.TryGetValue(workbookMatch.LoserName, out var loser))
                    {
                        result.Errors.Add($"Match skipped: '{workbookMatch.WinnerName}' vs '{workbookMatch.LoserName}' could not be matched to imported players");
                        continue;
                    }

                    await _dataService.AddMatchAsync(winner.Id, loser.Id, workbookMatch.WinnerScore, workbookMatch.LoserScore, workbookMatch.MatchDate);
                    // Appends the last match DataService returns after the add to the working list
                    // used by the duplicate check.
                    existingMatches.Add(_dataService.GetAllMatches().Last());

                    result.SuccessCount++;
                    result.SuccessMessages.Add($"Added match: {workbookMatch.WinnerName} defeated {workbookMatch.LoserName} ({workbookMatch.WinnerScore}-{workbookMatch.LoserScore}) from {workbookMatch.SheetName}");
                }
            }
            catch (Exception ex)
            {
                // Any exception from opening the workbook or from DataService ends the import
                // here; this method does not undo players or matches already added.
                result.Errors.Add($"Fatal error: {ex.Message}");
            }

            return result;
        }

        /// <summary>
        /// Import matches from CSV file.
        /// Format: Winner,Loser,Result or Winner,Loser,WinnerScore,LoserScore,MatchDate.
        /// </summary>
        public async Task<ImportResult> ImportMatchesFromCsvAsync(string filePath)
        {
            // Runs in three phases: parse every line into a CsvMatch, order and re-time the parsed
            // matches, then store each one not already present. A line rejected in the first phase
            // never reaches DataService.
            var result = new ImportResult();

            try
            {
                if (!File.Exists(filePath))
                {
                    throw new FileNotFoundException($"File not found: {filePath}");
                }

                var lines = await File.ReadAllLinesAsync(filePath);
                if (lines.Length == 0)
                {
                    throw new InvalidOperationException("CSV file is empty");
                }

                var header = SplitCsvLine(lines[0]).Select(h => h.Trim()).ToList();
                // The header fixes the layout for every line: a third header column named Result,
                // in any case, means Winner,Loser,Result with an optional date in the fourth
                // column; anything else means Winner,Loser,WinnerScore,LoserScore with an optional
                // date in the fifth. For example "Winner,Loser,Result,Date" gives minimumColumns 3
                // and dateColumnIndex 3.
                var usesResultColumn = header.Count > 2 &&
                    string.Equals(header[2], "Result", StringComparison.OrdinalIgnoreCase);
                var minimumColumns = usesResultColumn ? 3 : 4;
                var dateColumnIndex = usesResultColumn ? 3 : 4;

                var dataLines = lines.Skip(1).Where(l => !string.IsNullOrWhiteSpace(l)).ToList();
                if (dataLines.Count == 0)
                {
                    throw new InvalidOperationException("No data found in CSV file (only header)");
                }

                // Taken once before parsing; players must already exist, since this import never
                // creates them.
                var players = _dataService.GetAllPlayers();
                var existingMatches = _dataService.GetAllMatches();
                var parsedMatches = new List<CsvMatch>();

                foreach (var line in dataLines)
                {
                    try
                    {
                        // Fields come back split with quote handling but untrimmed, so each use
                        // below trims its own field.
                        var parts = SplitCsvLine(line);
                        if (parts.Count < minimumColumns)
                        {
                            result.Errors.Add($"Line skipped: '{line}' - Invalid format (need at least {minimumColumns} columns)");
                            continue;
                        }

                        var winnerName = parts[0].Trim();
                        var loserName = parts[1].Trim();
                        // A missing date column is allowed and becomes empty, which later means
                        // the current time.
                        var dateText = parts.Count > dateColumnIndex ? parts[dateColumnIndex].Trim() : string.Empty;
                        int winnerMatchPoints;
                        int loserMatchPoints;

                        if (usesResultColumn)
                        {
                            // Lower-cased with the invariant culture so "WIN", "Win" and "win"
                            // reach the same case.
                            var resultText = parts[2].Trim().ToLowerInvariant();
                            switch (resultText)
                            {
                                case "win":
                                    winnerMatchPoints = 3;
                                    loserMatchPoints = 0;
                                    break;
                                // Loss means the first-column player lost, so the names are
                                // swapped and the row is stored like a win: 3 points to the
                                // second-column player, 0 to the first.
                                case "loss":
                                    (winnerName, loserName) = (loserName, winnerName);
                                    winnerMatchPoints = 3;
                                    loserMatchPoints = 0;
                                    break;
                                // A draw gives 1 point each, and the first-column player stays in
                                // the winner slot.
                                case "draw":
                                    winnerMatchPoints = 1;
                                    loserMatchPoints = 1;
                                    break;
                                // The continue leaves the switch and moves on to the next CSV
                                // line, so no CsvMatch is built for it.
                                default:
                                    result.Errors.Add($"Line skipped: Invalid result '{parts[2].Trim()}' (must be Win, Loss or Draw)");
                                    continue;
                            }
                        }
                        else
                        {
                            var winnerMatchPointsText = parts[2].Trim();
                            var loserMatchPointsText = parts[3].Trim();

                            // Scores must parse as integers of zero or more, so "2.5" or "-1"
                            // rejects the line. The higher score wins, so a row whose second score
                            // is higher is stored with the names and scores swapped.
                            if (!int.TryParse(winnerMatchPointsText, out winnerMatchPoints) || winnerMatchPoints < 0)
                            {
                                result.Errors.Add($"Line skipped: Invalid winner score '{winnerMatchPointsText}' (must be non-negative)");
                                continue;
                            }

                            if (!int.TryParse(loserMatchPointsText, out loserMatchPoints) || loserMatchPoints < 0)
                            {
                                result.Errors.Add($"Line skipped: Invalid loser score '{loserMatchPointsText}' (must be non-negative)");
                                continue;
                            }

                            if (loserMatchPoints > winnerMatchPoints)
                            {
                                (winnerName, loserName) = (loserName, winnerName);
                                (winnerMatchPoints, loserMatchPoints) = (loserMatchPoints, winnerMatchPoints);
                            }
                        }

                        // Names match ignoring case and the first stored player with that name is
                        // used; an unknown name rejects the line instead of creating a player.
                        var winner = players.FirstOrDefault(p => string.Equals(p.Name, winnerName, StringComparison.OrdinalIgnoreCase));
                        var loser = players.FirstOrDefault(p => string.Equals(p.Name, loserName, StringComparison.OrdinalIgnoreCase));

                        if (winner == null)
                        {
                            result.Errors.Add($"Line skipped: Player '{winnerName}' not found in player list");
                            continue;
                        }

                        if (loser == null)
                        {
                            result.Errors.Add($"Line skipped: Player '{loserName}' not found in player list");
                            continue;
                        }

                        // Catches two names that differ only in case, such as "abc" and "ABC",
                        // which resolve to the same player.
                        if (winner.Id == loser.Id)
                        {
                            result.Errors.Add("Line skipped: Winner and loser cannot be the same player");
                            continue;
                        }

                        // A row without a date gets the current local time, counted as having a
                        // time so it is not re-spaced below. An unreadable date gets the same
                        // values plus a warning, because TryParseMatchDate overwrites both
                        // variables when it fails.
                        var date = DateTime.Now;
                        var hasTime = true;
                        if (!string.IsNullOrWhiteSpace(dateText) && !TryParseMatchDate(dateText, out date, out hasTime))
                        {
                            result.Warnings.Add($"Invalid date '{dateText}' - using current date instead");
                            date = DateTime.Now;
                            hasTime = true;
                        }

                        parsedMatches.Add(new CsvMatch
                        {
                            Winner = winner,
                            Loser = loser,
                            WinnerScore = winnerMatchPoints,
                            LoserScore = loserMatchPoints,
                            MatchDate = date,
                            HasTime = hasTime
                        });
                    }
                    catch (Exception ex)
                    {
                        result.Errors.Add($"Error processing line '{line}': {ex.Message}");
                    }
                }

                // OrderBy is stable, so rows with equal dates keep their file order, which the
                // re-spacing below follows.
                var orderedMatches = parsedMatches.OrderBy(m => m.MatchDate).ToList();

                // Date-only rows all sit at midnight, so each day's rows are moved to 00:00,
                // 00:01, 00:02 and so on in file order, giving each its own minute. These are the
                // same objects held in orderedMatches, so the new times carry into the loop below,
                // although the list is not sorted again.
                foreach (var dateGroup in orderedMatches.Where(m => !m.HasTime).GroupBy(m => m.MatchDate.Date))
                {
                    var offset = 0;
                    foreach (var match in dateGroup)
                    {
                        match.MatchDate = dateGroup.Key.AddMinutes(offset++);
                    }
                }

                foreach (var match in orderedMatches)
                {
                    var winnerName = match.Winner.Name;
                    var loserName = match.Loser.Name;

                    // A stored match equals this one when winner and loser names match ignoring
                    // case, scores match exactly and times differ by under a minute; re-importing
                    // the same file with date-only rows reproduces the same minutes and is
                    // recognised.
                    var isDuplicate = existingMatches.Any(m =>
                        m.WinnerName.Equals(winnerName, StringComparison.OrdinalIgnoreCase) &&
                        m.LoserName.Equals(loserName, StringComparison.OrdinalIgnoreCase) &&
                        m.WinnerScore == match.WinnerScore &&
                        m.LoserScore == match.LoserScore &&
                        Math.Abs((m.MatchDate - match.MatchDate).TotalMinutes) < 1);

                    if (isDuplicate)
                    {
                        result.Warnings.Add($"Duplicate match skipped: {winnerName} vs {loserName} ({match.WinnerScore}-{match.LoserScore}) on {match.MatchDate:yyyy-MM-dd}");
                        continue;
                    }

                    // Wrapped per match so one failed add is reported and the remaining matches
                    // are still tried.
                    try
                    {
                        await _dataService.AddMatchAsync(match.Winner.Id, match.Loser.Id, match.WinnerScore, match.LoserScore, match.MatchDate);
                        result.SuccessCount++;
                        // Equal scores, as every Draw row produces, are reported as a draw.
                        var resultText = match.WinnerScore == match.LoserScore
                            ? $"{winnerName} drew with {loserName} ({match.WinnerScore}-{match.LoserScore})"
                            : $"{winnerName} defeated {loserName} ({match.WinnerScore}-{match.LoserScore})";
                        result.SuccessMessages.Add($"Added match: {resultText} on {match.MatchDate:yyyy-MM-dd}");
                    }
                    catch (Exception ex)
                    {
                        result.Errors.Add($"Error adding match {winnerName} vs {loserName}: {ex.Message}");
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
        /// Tries the date-only layouts, then the date-time layouts, then a general
        /// invariant-culture parse. hasTime is true only when the parsed value has a non-zero time
        /// of day, so a value ending in 00:00 counts as date-only and is re-spaced like one. On
        /// failure it returns false with hasTime false.
        /// </summary>
        private static bool TryParseMatchDate(string value, out DateTime date, out bool hasTime)
        {
            if (DateTime.TryParseExact(value, DateOnlyFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
            {
                hasTime = false;
                return true;
            }

            if (DateTime.TryParseExact(value, DateTimeFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out date) ||
                DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
            {
                hasTime = date.TimeOfDay != TimeSpan.Zero;
                return true;
            }

            hasTime = false;
            return false;
        }

        /// <summary>
        /// Splits one CSV line on commas outside double quotes; inside quotes a doubled quote
        /// becomes one literal quote. Quote characters are dropped and fields are not trimmed. For
        /// example, a line with "A, B" in quotes followed by ,C,3 gives three fields: A, B then C
        /// then 3.
        /// </summary>
        private static List<string> SplitCsvLine(string line)
        {
            var fields = new List<string>();
            var current = new StringBuilder();
            var inQuotes = false;

            for (int i = 0; i < line.Length; i++)
            {
                var ch = line[i];

                if (inQuotes)
                {
                    // A quote followed by another quote inside a quoted field is an escaped quote;
                    // i++ skips the second one so it does not close the field.
                    if (ch == '"' && i + 1 < line.Length && line[i + 1] == '"')
                    {
                        current.Append('"');
                        i++;
                    }
                    else if (ch == '"')
                    {
                        inQuotes = false;
                    }
                    else
                    {
                        current.Append(ch);
                    }

                    continue;
                }

                // A quote outside quotes opens quoting even mid-field, so ab"c,d"e reads as the
                // single field abc,de.
                if (ch == '"')
                {
                    inQuotes = true;
                    continue;
                }

                if (ch == ',')
                {
                    fields.Add(current.ToString());
                    current.Clear();
                    continue;
                }

                current.Append(ch);
            }

            // The text after the last comma is always added, so n commas outside quotes give n + 1
            // fields, and an empty line gives one empty field.
            fields.Add(current.ToString());
            return fields;
        }

        /// <summary>
        /// Export players to CSV file.
        /// </summary>
        public async Task ExportPlayersToCsvAsync(string filePath)
        {
            try
            {
                // Standings are sorted by CurrentElo, highest first; names go through
                // EscapeCsvField, numbers are written in the invariant culture, and WinPercentage
                // has two decimals with a decimal point.
                var players = _dataService.GetAllPlayers().OrderByDescending(p => p.CurrentElo).ToList();
                var csv = new StringBuilder();

                csv.AppendLine("Name,CurrentElo,HighestElo,LowestElo,Wins,Draws,Losses,TotalMatches,WinPercentage");

                foreach (var player in players)
                {
                    csv.AppendLine(CultureInfo.InvariantCulture, $"{EscapeCsvField(player.Name)},{player.CurrentElo},{player.HighestElo},{player.LowestElo},{player.Wins},{player.Draws},{player.Losses},{player.TotalMatches},{player.WinPercentage:F2}");
                }

                await File.WriteAllTextAsync(filePath, csv.ToString(), Encoding.UTF8);
            }
            catch (Exception ex)
            {
                // Any failure, including writing the file, is rethrown as
                // InvalidOperationException with the original as inner exception. The imports
                // instead return their errors.
                throw new InvalidOperationException($"Error exporting players: {ex.Message}", ex);
            }
        }

        public async Task ExportPlayersEloToCsvAsync(string filePath)
        {
            try
            {
                // Same ordering as ExportPlayersToCsvAsync, reduced to name and current rating.
                var players = _dataService.GetAllPlayers().OrderByDescending(p => p.CurrentElo).ToList();
                var csv = new StringBuilder();

                csv.AppendLine("Name,CurrentElo");

                foreach (var player in players)
                {
                    csv.AppendLine($"{EscapeCsvField(player.Name)},{player.CurrentElo}");
                }

                await File.WriteAllTextAsync(filePath, csv.ToString(), Encoding.UTF8);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Error exporting players Elo: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Export matches to CSV file.
        /// </summary>
        public async Task ExportMatchesToCsvAsync(string filePath)
        {
            try
            {
                // Newest first, with dates written as yyyy-MM-dd HH:mm:ss and numbers in the
                // invariant culture; player names are escaped and the Elo columns are copied from
                // each stored match.
                var matches = _dataService.GetAllMatches().OrderByDescending(m => m.MatchDate).ToList();
                var csv = new StringBuilder();

                csv.AppendLine("MatchId,MatchDate,Player1Name,Player2Name,Player1Score,Player2Score,IsDraw,Player1EloChange,Player2EloChange,Player1NewElo,Player2NewElo");

                foreach (var match in matches)
                {
                    csv.AppendLine(CultureInfo.InvariantCulture, $"{match.Id},{match.MatchDate:yyyy-MM-dd HH:mm:ss},{EscapeCsvField(match.Player1Name)},{EscapeCsvField(match.Player2Name)},{match.Player1Score},{match.Player2Score},{match.IsDraw},{match.Player1EloChange},{match.Player2EloChange},{match.Player1NewElo},{match.Player2NewElo}");
                }

                await File.WriteAllTextAsync(filePath, csv.ToString(), Encoding.UTF8);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Error exporting matches: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Splits a sheet into match blocks. Rows are taken in row order, blank rows are skipped
        /// without ending a block, and a row whose first non-empty cell is an integer closes the
        /// open block and starts a new one. Example: rows with cells "1, A, Win, 3", then "B, Loss,
        /// 0", then "2, C, Draw" give two blocks, the first holding two rows.
        /// </summary>
        private static List<List<IXLRow>> GetMatchBlocks(IXLWorksheet sheet)
        {
            var rows = sheet.RowsUsed().OrderBy(row => row.RowNumber()).ToList();
            var blocks = new List<List<IXLRow>>();
            List<IXLRow>? currentBlock = null;

            foreach (var row in rows)
            {
                if (IsBlankRow(row))
                {
                    continue;
                }

                if (currentBlock != null && StartsNewMatch(row))
                {
                    blocks.Add(currentBlock);
                    currentBlock = new List<IXLRow>();
                }

                // Opens the first block on the first non-blank row, numbered or not, so rows above
                // the first numbered row form a block of their own.
                currentBlock ??= new List<IXLRow>();
                currentBlock.Add(row);
            }

            // The final block is never followed by a numbered row, so it is added here.
            if (currentBlock != null && currentBlock.Count > 0)
            {
                blocks.Add(currentBlock);
            }

            return blocks;
        }

        /// <summary>
        /// Turns one block into a match, or returns false with workbookMatch null. A draw needs two
        /// Draw rows; otherwise the first Win row and the first Loss row decide winner and loser,
        /// and any other rows are ignored.
        /// </summary>
        private static bool TryParseMatchBlock(List<IXLRow> block, string sheetName, out WorkbookMatch workbookMatch)
        {
            workbookMatch = null!;
            var rowData = block.Select(BuildRowInfo).Where(info => info.HasAnyData).ToList();
            // A block needs at least two rows with used cells, one per player.
            if (rowData.Count < 2)
            {
                return false;
            }

            // NormalizeResult gives canonical casing, so these exact comparisons match any
            // spelling of the word in the sheet.
            var drawRows = rowData.Where(info => info.Result == "Draw").ToList();
            if (drawRows.Count >= 2)
            {
                var firstDrawRow = drawRows[0];
                var secondDrawRow = drawRows[1];
                // The first draw player is resolved looking for the first name and the second
                // looking for the last, so the pair is filled from opposite ends of the block when
                // rows lack names.
                var firstName = GetResolvedName(firstDrawRow, rowData, preferFirst: true);
                var secondName = GetResolvedName(secondDrawRow, rowData, preferFirst: false);
                if (string.IsNullOrWhiteSpace(firstName) || string.IsNullOrWhiteSpace(secondName))
                {
                    return false;
                }

                // Draw scores default to 1 each when a draw row has no number.
                workbookMatch = new WorkbookMatch
                {
                    SheetName = sheetName,
                    StartRow = block[0].RowNumber(),
                    WinnerName = firstName,
                    LoserName = secondName,
                    WinnerScore = firstDrawRow.Score ?? 1,
                    LoserScore = secondDrawRow.Score ?? 1,
                    IsDraw = true
                };
                return true;
            }

            // A block with a single Draw row, or lacking a Win or a Loss row, gives no match and
            // the caller skips it without a message.
            var winnerRow = rowData.FirstOrDefault(info => info.Result == "Win");
            var loserRow = rowData.FirstOrDefault(info => info.Result == "Loss");
            if (winnerRow == null || loserRow == null)
            {
                return false;
            }

            var winnerName = GetResolvedName(winnerRow, rowData, preferFirst: true);
            var loserName = GetResolvedName(loserRow, rowData, preferFirst: false);
            if (string.IsNullOrWhiteSpace(winnerName) || string.IsNullOrWhiteSpace(loserName))
            {
                return false;
            }

            // Without a score cell the winner gets 3 and the loser 0, the same points the CSV
            // import gives a Win.
            workbookMatch = new WorkbookMatch
            {
                SheetName = sheetName,
                StartRow = block[0].RowNumber(),
                WinnerName = winnerName,
                LoserName = loserName,
                WinnerScore = winnerRow.Score ?? 3,
                LoserScore = loserRow.Score ?? 0,
                IsDraw = false
            };

            return true;
        }

        /// <summary>
        /// Reads one row into a name, a result and a score, scanning used cells left to right. The
        /// result is the last Win, Loss or Draw cell; the name is the first cell that is neither a
        /// result nor an integer, so a leading match number is never taken as a name. The score is
        /// the first integer right of the first result cell, otherwise the first integer anywhere:
        /// "1, A, Win, 3" gives score 3, while "1, A, Win" gives 1.
        /// </summary>
        private static RowInfo BuildRowInfo(IXLRow row)
        {
            string? name = null;
            string? result = null;
            int? score = null;

            var cells = row.CellsUsed().OrderBy(cell => cell.Address.ColumnNumber).ToList();
            foreach (var cell in cells)
            {
                var text = cell.GetString().Trim();
                if (string.IsNullOrWhiteSpace(text))
                {
                    continue;
                }

                if (IsResultValue(text))
                {
                    result = NormalizeResult(text);
                    continue;
                }

                if (name == null && !int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out _))
                {
                    name = text;
                }
            }

            var resultCell = cells.FirstOrDefault(cell => IsResultValue(cell.GetString()));
            if (resultCell != null)
            {
                foreach (var cell in cells.Where(cell => cell.Address.ColumnNumber > resultCell.Address.ColumnNumber))
                {
                    var text = cell.GetString().Trim();
                    if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsedScore))
                    {
                        score = parsedScore;
                        break;
                    }
                }
            }

            if (!score.HasValue)
            {
                foreach (var cell in cells)
                {
                    var text = cell.GetString().Trim();
                    if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsedScore))
                    {
                        score = parsedScore;
                        break;
                    }
                }
            }

            return new RowInfo
            {
                RowNumber = row.RowNumber(),
                Name = name,
                Result = result,
                Score = score,
                HasAnyData = cells.Count > 0
            };
        }

        /// <summary>
        /// Returns the row's own name, otherwise borrows one from the block, or null if no row has
        /// a name. preferFirst takes the nearest named row at or below this row; otherwise it takes
        /// the last named row at or below it. Each falls back to the first or last named row of the
        /// whole block. Example: with named rows 21 and 23, an unnamed Win at row 20 takes row 21's
        /// name and an unnamed Loss at row 22 takes row 23's.
        /// </summary>
        private static string? GetResolvedName(RowInfo rowInfo, List<RowInfo> blockRows, bool preferFirst)
        {
            if (!string.IsNullOrWhiteSpace(rowInfo.Name))
            {
                return rowInfo.Name;
            }

            if (preferFirst)
            {
                return blockRows.FirstOrDefault(info => !string.IsNullOrWhiteSpace(info.Name) && info.RowNumber >= rowInfo.RowNumber)?.Name
                    ?? blockRows.FirstOrDefault(info => !string.IsNullOrWhiteSpace(info.Name))?.Name;
            }

            return blockRows.LastOrDefault(info => !string.IsNullOrWhiteSpace(info.Name) && info.RowNumber >= rowInfo.RowNumber)?.Name
                ?? blockRows.LastOrDefault(info => !string.IsNullOrWhiteSpace(info.Name))?.Name;
        }

        /// <summary>
        /// A row is blank when none of its used cells has visible text; such rows are skipped and
        /// never split blocks.
        /// </summary>
        private static bool IsBlankRow(IXLRow row)
        {
            return !row.CellsUsed().Any(cell => !string.IsNullOrWhiteSpace(cell.GetString()));
        }

        /// <summary>
        /// Decides by the first non-empty cell only: an integer there, such as a match number,
        /// starts a block, while a name in that position does not, even if numbers follow. A row
        /// with no text returns false.
        /// </summary>
        private static bool StartsNewMatch(IXLRow row)
        {
            foreach (var cell in row.CellsUsed().OrderBy(cell => cell.Address.ColumnNumber))
            {
                var text = cell.GetString().Trim();
                if (string.IsNullOrWhiteSpace(text))
                {
                    continue;
                }

                return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out _);
            }

            return false;
        }

        /// <summary>
        /// Trims and ignores case; it both finds result cells and keeps result words out of the
        /// name.
        /// </summary>
        private static bool IsResultValue(string value)
        {
            return string.Equals(value.Trim(), "Win", StringComparison.OrdinalIgnoreCase)
                || string.Equals(value.Trim(), "Loss", StringComparison.OrdinalIgnoreCase)
                || string.Equals(value.Trim(), "Draw", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns the exact spelling TryParseMatchBlock compares against; any other text gives
        /// null, though BuildRowInfo calls it only after IsResultValue has matched.
        /// </summary>
        private static string? NormalizeResult(string value)
        {
            if (string.Equals(value.Trim(), "Win", StringComparison.OrdinalIgnoreCase))
            {
                return "Win";
            }

            if (string.Equals(value.Trim(), "Loss", StringComparison.OrdinalIgnoreCase))
            {
                return "Loss";
            }

            if (string.Equals(value.Trim(), "Draw", StringComparison.OrdinalIgnoreCase))
            {
                return "Draw";
            }

            return null;
        }

        /// <summary>
        /// Null or empty gives an empty field; a field holding a comma, quote or line break is
        /// wrapped in quotes with inner quotes doubled, the quoting SplitCsvLine reads back.
        /// Example: a"b,c becomes "a""b,c".
        /// </summary>
        private string EscapeCsvField(string field)
        {
            if (string.IsNullOrEmpty(field))
            {
                return string.Empty;
            }

            if (field.Contains(',') || field.Contains('"') || field.Contains('\n') || field.Contains('\r'))
            {
                return $"\"{field.Replace("\"", "\"\"")}\"";
            }

            return field;
        }
    }
}
