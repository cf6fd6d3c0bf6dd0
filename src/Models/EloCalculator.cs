using System;

namespace League_and_Elo_Tracker.Models
{
    /// <summary>
    /// Standard Elo with a fixed K of 32, so a single match moves a rating by at most 32 points.
    /// </summary>
    public class EloCalculator
    {
        private const int KFactor = 32;

        /// <summary>
        /// Calculates Elo rating change for a match result
        /// </summary>
        /// <param name="winnerRating">Current Elo rating of the winner</param>
        /// <param name="loserRating">Current Elo rating of the loser</param>
        /// <returns>Elo change for winner (positive) and loser (negative)</returns>
        public static (int winnerChange, int loserChange) CalculateEloChange(int winnerRating, int loserRating)
        {
            // Calculate expected scores using the Elo formula
            double expectedWinnerScore = 1.0 / (1.0 + Math.Pow(10, (loserRating - winnerRating) / 400.0));
            // The two expectations always sum to 1. Example: 1600 vs 1400 gives about 0.76 and
            // 0.24.
            double expectedLoserScore = 1.0 / (1.0 + Math.Pow(10, (winnerRating - loserRating) / 400.0));

            // Calculate actual Elo changes with K-factor
            // Winner gets K * (1 - expected_score)
            // Loser gets K * (0 - expected_score)
            double winnerEloChange = KFactor * (1.0 - expectedWinnerScore);
            // For 1600 beating 1400 this is about +7.7 and -7.7, rounded to +8 and -8.
            double loserEloChange = KFactor * (0.0 - expectedLoserScore);

            int winnerChange = (int)Math.Round(winnerEloChange);
            // Each side is rounded separately, so the two changes are usually, but not provably
            // always, equal and opposite.
            int loserChange = (int)Math.Round(loserEloChange);

            return (winnerChange, loserChange);
        }

        /// <summary>
        /// Calculates Elo rating change for a draw result
        /// </summary>
        /// <param name="player1Rating">Current Elo rating of player 1</param>
        /// <param name="player2Rating">Current Elo rating of player 2</param>
        /// <returns>Elo change for both players in a draw</returns>
        public static (int player1Change, int player2Change) CalculateEloChangeDraw(int player1Rating, int player2Rating)
        {
            // Calculate expected scores using the Elo formula
            double expectedPlayer1Score = 1.0 / (1.0 + Math.Pow(10, (player2Rating - player1Rating) / 400.0));
            // Equal ratings give 0.5 each, so a draw between equals changes nothing.
            double expectedPlayer2Score = 1.0 / (1.0 + Math.Pow(10, (player1Rating - player2Rating) / 400.0));

            // Calculate actual Elo changes with K-factor
            // In a draw, both players get K * (actual_score - expected_score)
            // For a draw, actual_score = 0.5 (both players tied)
            double player1EloChange = KFactor * (0.5 - expectedPlayer1Score);
            // The lower-rated player gains: 1400 drawing 1600 gives about +8.3 and -8.3, rounded
            // to +8 and -8.
            double player2EloChange = KFactor * (0.5 - expectedPlayer2Score);

            int player1Change = (int)Math.Round(player1EloChange);
            int player2Change = (int)Math.Round(player2EloChange);

            return (player1Change, player2Change);
        }
    }
}
