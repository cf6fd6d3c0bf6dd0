/*
 * Types for the import path. ImportResult collects the count and message lists of one import and
 * turns them into a readable summary. WorkbookMatch, RowInfo and CsvMatch hold intermediate data
 * read from workbook sheets and CSV lines before it becomes matches.
 */
using System;
using System.Text;
using System.Collections.Generic;
using League_and_Elo_Tracker.Models;

namespace League_and_Elo_Tracker.Services
{
    public class ImportResult
    {
        public int SuccessCount { get; set; }
        public List<string> SuccessMessages { get; set; } = new List<string>();
        public List<string> Warnings { get; set; } = new List<string>();
        public List<string> Errors { get; set; } = new List<string>();

        public bool HasErrors => Errors.Count > 0;
        public bool HasWarnings => Warnings.Count > 0;
        /// <summary>
        /// Warnings do not affect success. A single error, or zero imported items, makes this
        /// false.
        /// </summary>
        public bool IsSuccess => SuccessCount > 0 && !HasErrors;

        public string GetSummary()
        {
            var sb = new StringBuilder();
            // The warnings and errors sections are added only when they are non-empty.
            // SuccessMessages never appear in this summary.
            sb.AppendLine($"Import completed: {SuccessCount} items imported successfully");

            if (HasWarnings)
            {
                // The leading newline puts a blank line before each section heading.
                sb.AppendLine($"\nWarnings ({Warnings.Count}):");
                foreach (var warning in Warnings)
                    sb.AppendLine($"  - {warning}");
            }

            if (HasErrors)
            {
                sb.AppendLine($"\nErrors ({Errors.Count}):");
                foreach (var error in Errors)
                    sb.AppendLine($"  - {error}");
            }

            return sb.ToString();
        }
    }

    internal sealed class WorkbookMatch
    {
        public string SheetName { get; set; } = string.Empty;
        /// <summary>
        /// SheetName and StartRow record where in the workbook this match was read from.
        /// </summary>
        public int StartRow { get; set; }
        public string WinnerName { get; set; } = string.Empty;
        public int WinnerScore { get; set; }
        public string LoserName { get; set; } = string.Empty;
        public int LoserScore { get; set; }
        public bool IsDraw { get; set; }
        public DateTime MatchDate { get; set; }
    }

    internal sealed class RowInfo
    {
        public int RowNumber { get; set; }
        public string? Name { get; set; }
        public string? Result { get; set; }
        public int? Score { get; set; }
        /// <summary>
        /// Name, Result and Score are nullable, so a missing value stays distinct from an empty
        /// string or a zero score.
        /// </summary>
        public bool HasAnyData { get; set; }
    }

    /// <summary>
    /// One match as read from a CSV line; HasTime is false for a date-only value, which the import
    /// re-spaces to its own minute of that day.
    /// </summary>
    internal sealed class CsvMatch
    {
        /// <summary>
        /// null! only silences nullability warnings; both players are null until the creator
        /// assigns them.
        /// </summary>
        public Player Winner { get; set; } = null!;
        public Player Loser { get; set; } = null!;
        public int WinnerScore { get; set; }
        public int LoserScore { get; set; }
        public DateTime MatchDate { get; set; }
        public bool HasTime { get; set; }
    }
}
