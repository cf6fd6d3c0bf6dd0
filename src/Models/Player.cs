/*
 * Holds one player's rating and record and notifies bound views when any of them changes. Each
 * setter stores a new value and raises PropertyChanged only if the value differs. The setters for
 * Wins, Draws and TotalMatches also raise a change for the computed WinPercentage so a bound view
 * refreshes it. UpdateStats applies one match result through these setters: a result counter, the
 * match total, the current rating and the rating extremes. The JsonConstructor constructor fills
 * the fields directly, so loading raises no events. Rank is excluded from JSON and must be set
 * after loading.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;

namespace League_and_Elo_Tracker.Models
{
    public class Player : INotifyPropertyChanged
    {
        // Private backing fields to avoid recursion
        private Guid _id;
        /// <summary>
        /// Backing fields let the JSON constructor assign values without raising events, and let
        /// each setter compare against the old value before notifying.
        /// </summary>
        private int _currentElo;
        private int _highestElo;
        private int _lowestElo;
        private int _wins;
        private int _losses;
        private int _draws;
        private int _totalMatches;
        private int _rank;

        [JsonPropertyName("id")]
        public Guid Id
        {
            get => _id;
            set
            {
                if (_id != value)
                {
                    _id = value;
                    OnPropertyChanged(nameof(Id));
                }
            }
        }

        [JsonPropertyName("name")]
        public string Name 
        {
            get => _name;
            set
            {
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged(nameof(Name));
                }
            }
        }

        [JsonPropertyName("currentElo")]
        public int CurrentElo 
        {
            get => _currentElo;
            set
            {
                if (_currentElo != value)
                {
                    _currentElo = value;
                    OnPropertyChanged(nameof(CurrentElo));
                }
            }
        }

        [JsonPropertyName("highestElo")]
        public int HighestElo 
        {
            get => _highestElo;
            set
            {
                if (_highestElo != value)
                {
                    _highestElo = value;
                    OnPropertyChanged(nameof(HighestElo));
                }
            }
        }

        [JsonPropertyName("lowestElo")]
        public int LowestElo 
        {
            get => _lowestElo;
            set
            {
                if (_lowestElo != value)
                {
                    _lowestElo = value;
                    OnPropertyChanged(nameof(LowestElo));
                }
            }
        }

        [JsonPropertyName("wins")]
        public int Wins 
        {
            get => _wins;
            set
            {
                if (_wins != value)
                {
                    _wins = value;
                    OnPropertyChanged(nameof(Wins));
                    // WinPercentage has no setter of its own that could raise this event, so the
                    // properties it reads from raise it instead.
                    OnPropertyChanged(nameof(WinPercentage));
                }
            }
        }

        [JsonPropertyName("losses")]
        public int Losses 
        {
            get => _losses;
            set
            {
                if (_losses != value)
                {
                    _losses = value;
                    OnPropertyChanged(nameof(Losses));
                }
            }
        }

        [JsonPropertyName("draws")]
        public int Draws 
        {
            get => _draws;
            set
            {
                if (_draws != value)
                {
                    _draws = value;
                    OnPropertyChanged(nameof(Draws));
                    OnPropertyChanged(nameof(WinPercentage));
                }
            }
        }

        /// <summary>
        /// Not saved to JSON, so it is 0 after loading until something assigns it.
        /// </summary>
        [JsonIgnore]
        public int Rank 
        {
            get => _rank;
            set
            {
                if (_rank != value)
                {
                    _rank = value;
                    OnPropertyChanged(nameof(Rank));
                }
            }
        }

        [JsonPropertyName("totalMatches")]
        public int TotalMatches 
        {
            get => _totalMatches;
            set
            {
                if (_totalMatches != value)
                {
                    _totalMatches = value;
                    OnPropertyChanged(nameof(TotalMatches));
                    OnPropertyChanged(nameof(WinPercentage));
                }
            }
        }

        /// <summary>
        /// Draws count in the denominator through TotalMatches. For example, 3 wins, 1 draw and 0
        /// losses give 3 / 4 * 100 = 75. With no matches the result is 0 rather than a division by
        /// zero.
        /// </summary>
        [JsonIgnore]
        public double WinPercentage => TotalMatches == 0 ? 0 : (double)Wins / TotalMatches * 100;

        /// <summary>
        /// Initialized here so Name is never null, even before a constructor body runs.
        /// </summary>
        private string _name = string.Empty;

        // Default constructor, used when a new player is added
        public Player()
        {
            // A new player starts at 1500 for current, highest and lowest rating. Because all
            // three are equal, the first match moves exactly one of the extremes.
            Id = Guid.NewGuid();
            Name = string.Empty;
            CurrentElo = 1500;
            HighestElo = 1500;
            LowestElo = 1500;
            Wins = 0;
            Losses = 0;
            Draws = 0;
            TotalMatches = 0;
        }

        // Constructor used for JSON deserialization
        [JsonConstructor]
        public Player(Guid id, string name, int currentElo, int highestElo, int lowestElo, int wins, int losses, int totalMatches, int draws = 0)
        {
            // Writes fields directly, so deserializing raises no change events. A missing draws
            // value becomes 0, and Rank stays at 0.
            _id = id;
            _name = name;
            _currentElo = currentElo;
            _highestElo = highestElo;
            _lowestElo = lowestElo;
            _wins = wins;
            _losses = losses;
            _draws = draws;
            _totalMatches = totalMatches;
        }

        /// <summary>
        /// isDraw is checked first, so isWin is ignored for a draw. Each counter changes through
        /// its setter and raises its events. Example: with HighestElo 1520, LowestElo 1480 and
        /// newElo 1535, HighestElo becomes 1535 and LowestElo stays 1480.
        /// </summary>
        public void UpdateStats(bool isWin, bool isDraw, int newElo)
        {
            if (isDraw)
                Draws++;
            else if (isWin)
                Wins++;
            else
                Losses++;
                
            TotalMatches++;
            CurrentElo = newElo;

            if (newElo > HighestElo)
                HighestElo = newElo;
            if (newElo < LowestElo)
                LowestElo = newElo;
        }

        public override string ToString()
        {
            return Name;
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Every setter in this class passes the name explicitly through nameof; CallerMemberName
        /// supplies the name only when a caller omits the argument.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
