/*
 * Drives CSV and Excel imports and CSV exports against an emptied store. Each import returns a
 * success count plus separate error and warning lists: unusable rows become errors, while names
 * already stored, duplicate matches and unreadable dates become warnings. Name lookup ignores
 * case, quoted fields may hold commas, re-importing a file adds nothing, and same-day matches are
 * spaced a minute apart.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ClosedXML.Excel;
using League_and_Elo_Tracker.Services;
using Xunit;

namespace League_and_Elo_Tracker.Tests
{
    public class ImportExportServiceTests
    {
        [Fact]
        public async Task ImportPlayersCsv_AddsNewNames_SkipsStoredOnes_RejectsShortNames_ReportsMissingFile()
        {
            var dataService = await TestSupport.StartAsync();
            var importExportService = new ImportExportService(dataService);
            await dataService.AddPlayerAsync("Alice");
            // The first line is a header, and "  Carol  " is trimmed. ALICE matches the stored
            // Alice regardless of case and only warns, the one-letter X is an error, and the blank
            // line yields neither, so two players are added.
            var file = TestSupport.TempFile(".csv", "Name\nBob\n  Carol  \nALICE\nX\n\n");

            var result = await importExportService.ImportPlayersFromCsvAsync(file);

            Assert.Equal(2, result.SuccessCount);
            Assert.Equal(new[] { "Alice", "Bob", "Carol" }, dataService.GetAllPlayers().Select(p => p.Name));
            Assert.Contains("already exists", Assert.Single(result.Warnings));
            Assert.Contains("'X'", Assert.Single(result.Errors));

            // TempFile without content creates no file, so the import reports one fatal error and
            // adds nothing.
            var missing = await importExportService.ImportPlayersFromCsvAsync(TestSupport.TempFile(".csv"));
            Assert.StartsWith("Fatal error", Assert.Single(missing.Errors));
            Assert.Equal(0, missing.SuccessCount);
        }

        [Fact]
        public async Task ImportMatchesCsv_ReadsBothLayoutsAndDateFormats_AndSkipsTheSameFileAgain()
        {
            var dataService = await TestSupport.StartAsync();
            var importExportService = new ImportExportService(dataService);
            var ann = await dataService.AddPlayerAsync("Smith, Ann");
            var bob = await dataService.AddPlayerAsync("Bob");
            // The quotes keep "Smith, Ann" as one field, "bob" finds Bob, and the first two rows
            // use month/day/year and ISO dates.
            var scores = TestSupport.TempFile(".csv",
                "Player1Name,Player2Name,Player1Score,Player2Score,MatchDate\n" +
                "\"Smith, Ann\",bob,3,1,03/15/2026\n" +
                "Bob,\"Smith, Ann\",2,2,2026-03-16\n" +
                "Bob,Nobody,1,0,2026-03-17\n");

            var result = await importExportService.ImportMatchesFromCsvAsync(scores);

            Assert.Equal(2, result.SuccessCount);
            Assert.Contains("'Nobody' not found", Assert.Single(result.Errors));
            var matches = dataService.GetAllMatches();
            Assert.Equal((ann.Id, bob.Id, 3, 1, false), (matches[0].WinnerId, matches[0].LoserId, matches[0].WinnerScore, matches[0].LoserScore, matches[0].IsDraw));
            Assert.Equal(new DateTime(2026, 3, 15), matches[0].MatchDate);
            Assert.True(matches[1].IsDraw);
            Assert.Equal(new DateTime(2026, 3, 16), matches[1].MatchDate);

            // In the Winner,Loser,Result layout, a Loss means the first-named player lost, so Ann
            // becomes the winner. With no scores given, the match is stored as 3–0.
            var results = TestSupport.TempFile(".csv", "Winner,Loser,Result,Date\nBob,\"Smith, Ann\",Loss,2026-03-18\n");
            Assert.Equal(1, (await importExportService.ImportMatchesFromCsvAsync(results)).SuccessCount);
            var swapped = dataService.GetAllMatches().Last();
            Assert.Equal((ann.Id, bob.Id, 3, 0), (swapped.WinnerId, swapped.LoserId, swapped.WinnerScore, swapped.LoserScore));

            // Re-reading the first file skips both rows already stored as duplicates, so the total
            // stays at those two plus the one result row.
            var again = await importExportService.ImportMatchesFromCsvAsync(scores);
            Assert.Equal(0, again.SuccessCount);
            Assert.Equal(2, again.Warnings.Count(w => w.StartsWith("Duplicate match skipped")));
            Assert.Equal(3, dataService.GetAllMatches().Count);
        }

        [Fact]
        public async Task ImportMatchesCsv_RejectsBadLines_WarnsOnBadDates_AndSpacesSameDayRowsByAMinute()
        {
            var dataService = await TestSupport.StartAsync();
            var importExportService = new ImportExportService(dataService);
            await dataService.AddPlayerAsync("Alice");
            await dataService.AddPlayerAsync("Bob");
            // Rows in order: too few columns, a negative score, one player named twice in
            // different case, two matches on 2 January, a higher second score, and an unreadable
            // date.
            var scores = TestSupport.TempFile(".csv",
                "Player1Name,Player2Name,Player1Score,Player2Score,MatchDate\n" +
                "Alice,Bob,3\n" +
                "Alice,Bob,-1,0,2026-01-01\n" +
                "Alice,ALICE,1,0,2026-01-01\n" +
                "Alice,Bob,2,0,2026-01-02\n" +
                "Bob,Alice,2,1,2026-01-02\n" +
                "Alice,Bob,0,2,2026-01-03\n" +
                "Alice,Bob,1,0,not a date\n");

            var result = await importExportService.ImportMatchesFromCsvAsync(scores);

            // The three rejected rows become errors in file order, while the bad-date row only
            // warns and is still imported, giving four successes.
            Assert.Equal(4, result.SuccessCount);
            Assert.Equal(3, result.Errors.Count);
            Assert.Contains("at least 4 columns", result.Errors[0]);
            Assert.Contains("Invalid winner score '-1'", result.Errors[1]);
            Assert.Contains("cannot be the same player", result.Errors[2]);
            Assert.Contains("Invalid date 'not a date'", Assert.Single(result.Warnings));
            // The second 2 January match is stored one minute after the first, so the two get
            // distinct times.
            var sameDay = dataService.GetAllMatches().Take(2).Select(m => m.MatchDate);
            Assert.Equal(new[] { new DateTime(2026, 1, 2), new DateTime(2026, 1, 2, 0, 1, 0) }, sameDay);
            // A higher second score makes Bob the winner, and the 0–2 row is stored as 2–0 from
            // the winner's side.
            var secondScoreHigher = dataService.GetAllMatches()[2];
            Assert.Equal(("Bob", "Alice", 2, 0), (secondScoreHigher.WinnerName, secondScoreHigher.LoserName, secondScoreHigher.WinnerScore, secondScoreHigher.LoserScore));

            // Only the result error is reported for this three-column row, so the Result layout
            // needs no date column.
            var badResult = TestSupport.TempFile(".csv", "Winner,Loser,Result\nAlice,Bob,Maybe\n");
            Assert.Contains("Invalid result 'Maybe'", Assert.Single((await importExportService.ImportMatchesFromCsvAsync(badResult)).Errors));
        }

        [Fact]
        public async Task ImportLeagueRounds_CreatesPlayersAndMatches_AndSkipsThemWhenImportedAgain()
        {
            var dataService = await TestSupport.StartAsync();
            var importExportService = new ImportExportService(dataService);
            // Each match is a pair of rows, with a blank row between pairs. Column A is filled
            // only on the pair's first row, B holds the name, C the result ("loss" in lower case
            // is accepted) and D the score.
            var file = TestSupport.TempFile(".xlsx");
            using (var workbook = new XLWorkbook())
            {
                // The asserted dates take this creation day, drop the 09:30, and put the second
                // match a minute later.
                workbook.Properties.Created = new DateTime(2026, 3, 1, 9, 30, 0);
                var sheet = workbook.AddWorksheet("Round 1");
                sheet.Cell(1, 1).Value = 1;
                sheet.Cell(1, 2).Value = "Alice";
                sheet.Cell(1, 3).Value = "Win";
                sheet.Cell(1, 4).Value = 3;
                sheet.Cell(2, 2).Value = "Bob";
                sheet.Cell(2, 3).Value = "loss";
                sheet.Cell(2, 4).Value = 1;
                sheet.Cell(4, 1).Value = 2;
                sheet.Cell(4, 2).Value = "Carol";
                sheet.Cell(4, 3).Value = "Draw";
                sheet.Cell(4, 4).Value = 2;
                sheet.Cell(5, 2).Value = "Alice";
                sheet.Cell(5, 3).Value = "Draw";
                sheet.Cell(5, 4).Value = 2;
                workbook.SaveAs(file);
            }

            var result = await importExportService.ImportLeagueRoundsFromExcelAsync(file);

            Assert.Equal(2, result.SuccessCount);
            Assert.Empty(result.Errors);
            // Players are created in order of first appearance. In the draw pair, the first row's
            // player, Carol, is stored on the winner side.
            Assert.Equal(new[] { "Alice", "Bob", "Carol" }, dataService.GetAllPlayers().Select(p => p.Name));
            var matches = dataService.GetAllMatches();
            Assert.Equal(("Alice", "Bob", 3, 1, false), (matches[0].WinnerName, matches[0].LoserName, matches[0].WinnerScore, matches[0].LoserScore, matches[0].IsDraw));
            Assert.Equal(("Carol", "Alice", 2, 2, true), (matches[1].WinnerName, matches[1].LoserName, matches[1].WinnerScore, matches[1].LoserScore, matches[1].IsDraw));
            Assert.Equal(new DateTime(2026, 3, 1, 0, 1, 0), matches[1].MatchDate);

            // A second import skips both matches as duplicates and warns once per distinct name,
            // three in all, though Alice appears twice.
            var again = await importExportService.ImportLeagueRoundsFromExcelAsync(file);
            Assert.Equal(0, again.SuccessCount);
            Assert.Equal(2, again.Warnings.Count(w => w.StartsWith("Duplicate match skipped")));
            Assert.Equal(3, again.Warnings.Count(w => w.EndsWith("already exists - skipped")));
            Assert.Equal(3, dataService.GetAllPlayers().Count);
            Assert.Equal(2, dataService.GetAllMatches().Count);
        }

        [Fact]
        public async Task Exports_WriteHeaderAndRows_BestRatingAndNewestMatchFirst_QuotingCommas()
        {
            // A culture with a decimal comma and its own time separator and minus sign; the files
            // must not change with it.
            CultureInfo.CurrentCulture = new CultureInfo("fi-FI");
            var dataService = await TestSupport.StartAsync();
            var importExportService = new ImportExportService(dataService);
            var ann = await dataService.AddPlayerAsync("Smith, Ann");
            var bob = await dataService.AddPlayerAsync("Bob");
            var carol = await dataService.AddPlayerAsync("Carol");
            var older = await dataService.AddMatchAsync(ann.Id, bob.Id, 3, 1, new DateTime(2026, 5, 1, 18, 0, 0));
            var newer = await dataService.AddMatchAsync(carol.Id, bob.Id, 2, 0, new DateTime(2026, 5, 2, 18, 30, 0));
            var playersFile = TestSupport.TempFile(".csv");
            var eloFile = TestSupport.TempFile(".csv");
            var matchesFile = TestSupport.TempFile(".csv");

            // Ann beats Bob at 1500 each for ±16. Carol at 1500 then meets Bob at 1484 and gains
            // 15, since 32 × (1 − 0.523) ≈ 15.3.
            await importExportService.ExportPlayersToCsvAsync(playersFile);
            await importExportService.ExportPlayersEloToCsvAsync(eloFile);
            await importExportService.ExportMatchesToCsvAsync(matchesFile);

            // Rows are ordered best rating first. A name with a comma is quoted, win percentages
            // keep two decimals with a point, and Bob's highest stays at his 1500 start.
            Assert.Equal(new[]
            {
                "Name,CurrentElo,HighestElo,LowestElo,Wins,Draws,Losses,TotalMatches,WinPercentage",
                "\"Smith, Ann\",1516,1516,1500,1,0,0,1,100.00",
                "Carol,1515,1515,1500,1,0,0,1,100.00",
                $"Bob,{bob.CurrentElo},1500,{bob.CurrentElo},0,0,2,2,0.00"
            }, File.ReadAllLines(playersFile));
            Assert.Equal(new[] { "Name,CurrentElo", "\"Smith, Ann\",1516", "Carol,1515", $"Bob,{bob.CurrentElo}" }, File.ReadAllLines(eloFile));
            // Matches are listed newest first with Player1 as the winner, ISO dates with 24-hour
            // colon times, and a plain hyphen minus. Each row shows the ratings after that match,
            // so the older row still shows Bob at 1484.
            Assert.Equal(new[]
            {
                "MatchId,MatchDate,Player1Name,Player2Name,Player1Score,Player2Score,IsDraw,Player1EloChange,Player2EloChange,Player1NewElo,Player2NewElo",
                $"{newer.Id},2026-05-02 18:30:00,Carol,Bob,2,0,False,15,-15,1515,{bob.CurrentElo}",
                $"{older.Id},2026-05-01 18:00:00,\"Smith, Ann\",Bob,3,1,False,16,-16,1516,1484"
            }, File.ReadAllLines(matchesFile));
        }
    }
}
