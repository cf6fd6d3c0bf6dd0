using System;
using System.Text.Json.Serialization;

namespace League_and_Elo_Tracker.Models
{
    public class Match
    {
        /// <summary>
        /// These start as empty strings so the name properties never return null before a value is
        /// assigned.
        /// </summary>
        private string _player1Name = string.Empty;
        private string _player2Name = string.Empty;

        [JsonPropertyName("id")]
        public Guid Id { get; set; }

        [JsonPropertyName("player1Id")]
        public Guid Player1Id { get; set; }

        /// <summary>
        /// This is a private alias of Player1Id under the winnerId key. It has no storage of its
        /// own, so setting it changes Player1Id, and the same pattern holds for every other
        /// winner/loser JSON alias below.
        /// </summary>
        [JsonPropertyName("winnerId")]
        private Guid WinnerIdJson { get => Player1Id; set => Player1Id = value; }

        [JsonPropertyName("player1Name")]
        public string Player1Name { get => _player1Name; set => _player1Name = value; }

        [JsonPropertyName("winnerName")]
        private string WinnerNameJson { get => Player1Name; set => Player1Name = value; }

        [JsonPropertyName("player2Id")]
        public Guid Player2Id { get; set; }

        [JsonPropertyName("loserId")]
        private Guid LoserIdJson { get => Player2Id; set => Player2Id = value; }

        [JsonPropertyName("player2Name")]
        public string Player2Name { get => _player2Name; set => _player2Name = value; }

        [JsonPropertyName("loserName")]
        private string LoserNameJson { get => Player2Name; set => Player2Name = value; }

        [JsonPropertyName("player1Score")]
        public int Player1Score { get; set; }

        [JsonPropertyName("winnerScore")]
        private int WinnerScoreJson { get => Player1Score; set => Player1Score = value; }

        [JsonPropertyName("player2Score")]
        public int Player2Score { get; set; }

        [JsonPropertyName("loserScore")]
        private int LoserScoreJson { get => Player2Score; set => Player2Score = value; }

        [JsonPropertyName("matchDate")]
        public DateTime MatchDate { get; set; }

        [JsonPropertyName("player1EloChange")]
        public int Player1EloChange { get; set; }

        [JsonPropertyName("winnerEloChange")]
        private int WinnerEloChangeJson { get => Player1EloChange; set => Player1EloChange = value; }

        [JsonPropertyName("player2EloChange")]
        public int Player2EloChange { get; set; }

        [JsonPropertyName("loserEloChange")]
        private int LoserEloChangeJson { get => Player2EloChange; set => Player2EloChange = value; }

        [JsonPropertyName("player1NewElo")]
        public int Player1NewElo { get; set; }

        [JsonPropertyName("winnerNewElo")]
        private int WinnerNewEloJson { get => Player1NewElo; set => Player1NewElo = value; }

        [JsonPropertyName("player2NewElo")]
        public int Player2NewElo { get; set; }

        [JsonPropertyName("loserNewElo")]
        private int LoserNewEloJson { get => Player2NewElo; set => Player2NewElo = value; }

        /// <summary>
        /// When true, the Player1/Player2 order carries no winner meaning, and ToString prints
        /// "drew with" instead of "defeated".
        /// </summary>
        [JsonPropertyName("isDraw")]
        public bool IsDraw { get; set; } 

        // Helper properties for compatibility
        [JsonIgnore]
        public Guid WinnerId { get => Player1Id; set => Player1Id = value; }
        /// <summary>
        /// Each of these forwards to a Player1/Player2 property. Code written in winner/loser terms
        /// is only correct for non-draw matches, where Player1 is the winner.
        /// </summary>
        [JsonIgnore]
        public string WinnerName { get => Player1Name; set => Player1Name = value; }
        [JsonIgnore]
        public Guid LoserId { get => Player2Id; set => Player2Id = value; }
        [JsonIgnore]
        public string LoserName { get => Player2Name; set => Player2Name = value; }
        [JsonIgnore]
        public int WinnerScore { get => Player1Score; set => Player1Score = value; }
        [JsonIgnore]
        public int LoserScore { get => Player2Score; set => Player2Score = value; }
        [JsonIgnore]
        public int WinnerEloChange { get => Player1EloChange; set => Player1EloChange = value; }
        [JsonIgnore]
        public int LoserEloChange { get => Player2EloChange; set => Player2EloChange = value; }
        [JsonIgnore]
        public int WinnerNewElo { get => Player1NewElo; set => Player1NewElo = value; }
        [JsonIgnore]
        public int LoserNewElo { get => Player2NewElo; set => Player2NewElo = value; }

        // Default constructor for JSON deserialization
        public Match()
        {
            // When this constructor is used for deserialization, these defaults last only for
            // values the JSON leaves out. Properties present in the JSON are set after the
            // constructor runs and replace them.
            Id = Guid.NewGuid();
            MatchDate = DateTime.Now;
            // Initialize backing fields to avoid null warnings
            _player1Name = string.Empty;
            _player2Name = string.Empty;
            IsDraw = false;
        }

        // Parameterized constructor
        public Match(
            Guid player1Id,
            string player1Name,
            Guid player2Id,
            string player2Name,
            int player1Score,
            int player2Score,
            int player1EloChange,
            int player2EloChange,
            int player1NewElo,
            int player2NewElo,
            bool isDraw)
        {
            // Each match gets a fresh Id and the current local time. The caller passes in Elo
            // changes and new ratings that are already computed; none are derived here.
            Id = Guid.NewGuid();
            Player1Id = player1Id;
            Player1Name = player1Name;
            Player2Id = player2Id;
            Player2Name = player2Name;
            Player1Score = player1Score;
            Player2Score = player2Score;
            MatchDate = DateTime.Now;
            Player1EloChange = player1EloChange;
            Player2EloChange = player2EloChange;
            Player1NewElo = player1NewElo;
            Player2NewElo = player2NewElo;
            IsDraw = isDraw;
        }

        public override string ToString()
        {
            // Only non-negative changes get a "+", because negative numbers already format with
            // "-". A change of 16 shows "+16", -16 shows "-16", and zero shows "+0".
            string player1ChangeSign = Player1EloChange >= 0 ? "+" : string.Empty;
            string player2ChangeSign = Player2EloChange >= 0 ? "+" : string.Empty;

            if (IsDraw)
            {
                // The date prints as year-month-day with 24-hour time. Both branches build the
                // same layout and differ only in the verb between the two players.
                return $"{MatchDate:yyyy-MM-dd HH:mm} | " +
                       $"{Player1Name} ({player1ChangeSign}{Player1EloChange} → {Player1NewElo}) " +
                       $"drew with " +
                       $"{Player2Name} ({player2ChangeSign}{Player2EloChange} → {Player2NewElo}) | " +
                       $"Score: {Player1Score}-{Player2Score}";
            }
            else
            {
                return $"{MatchDate:yyyy-MM-dd HH:mm} | " +
                       $"{Player1Name} ({player1ChangeSign}{Player1EloChange} → {Player1NewElo}) " +
                       $"defeated " +
                       $"{Player2Name} ({player2ChangeSign}{Player2EloChange} → {Player2NewElo}) | " +
                       $"Score: {Player1Score}-{Player2Score}";
            }
        }
    }
}
