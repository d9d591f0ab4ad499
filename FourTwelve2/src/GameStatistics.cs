/*
 * Keeps play statistics in the application property store as one JSON string. SaveGame loads the
 * stored record or starts a new one, then bumps totals, day counts and extension counts, both
 * overall and for the board's model. It writes the record back and also stores the last day and
 * points. ResetCounter zeroes the counters and rewrites the record. IsTimeForReview and
 * SetTimeForReview share the "LastReviewDay" and "ReviewInterval" properties to decide when to ask
 * for a review. Every writer starts a property save without awaiting it.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace FourTwelve2
{
    /// <summary>
    /// Simple holder for all data related to statistics.
    /// </summary>
    public sealed class GameStatistic
    {
        public int TotalPlayed { get; set; }

        public int TotalStarted { get; set; }

        public DateTime LastPlayedDay { get; set; }

        public DateTime FirstPlayedDay { get; set; }

        public int DaysPlayed { get; set; }

        public int OdoPlayed { get; set; }

        /// <summary>
        /// Holder for statistic per board variant
        /// </summary>
        public Dictionary<GameModel, GameModelStatistic> VariantPlayed { get; } = new();
    }

    /// <summary>
    /// Holder for statistic per board variant
    /// </summary>
    public sealed class GameModelStatistic
    {
        public int TotalPlayed { get; set; }

        public int TotalStarted { get; set; }

        public DateTime LastDay { get; set; }

        public DateTime FirstDay { get; set; }

        public int DaysPlayed { get; set; }

        public int OdoPlayed { get; set; }
    }

    internal static class GameStatistics
    {
        /// <summary>
        /// A completed game (isGameOver) raises TotalPlayed, and any other save raises
        /// TotalStarted. lastPlayedDay is compared by exact DateTime equality, so the day counts
        /// only act as day counts if callers pass a date without a time part.
        /// </summary>
        public static GameStatistic SaveGame(BoardComposition boardComposition, int points, bool isGameOver, DateTime lastPlayedDay)
        {
            var gameModel = boardComposition.Model;

            GameStatistic? gameStatistic = null;

            var props = Application.Current.Properties;

            if (props.ContainsKey("GameStatsV1.P1"))
            {
                // A stored value that is not a string, or that fails to parse, yields null here,
                // and a fresh record is started below in place of the old counts.
                gameStatistic = LoadGameStatsV2(props["GameStatsV1.P1"] as string);
            }

            if (gameStatistic == null)
            {
                gameStatistic = new GameStatistic
                {
                    FirstPlayedDay = lastPlayedDay
                };
            }

            if (isGameOver)
            {
                gameStatistic.TotalPlayed += 1;
            }
            else
            {
                gameStatistic.TotalStarted += 1;
            }

            // A fresh record has the default LastPlayedDay, so its first save counts one day.
            // Example: the first save on day D gives DaysPlayed 1, a second save on D keeps 1, and
            // a save on D+1 gives 2.
            if (gameStatistic.LastPlayedDay != lastPlayedDay)
            {
                gameStatistic.DaysPlayed += 1;
            }

            gameStatistic.LastPlayedDay = lastPlayedDay;

            if (boardComposition.Extension == GameExtension.Con2)
            {
                gameStatistic.OdoPlayed++;
            }

            // The first save for a model creates its entry, and the same per-model counting then
            // follows.
            if (!gameStatistic.VariantPlayed.TryGetValue(gameModel, out var gameModelStatistic))
            {
                gameStatistic.VariantPlayed[gameModel] = gameModelStatistic = new GameModelStatistic()
                {
                    FirstDay = lastPlayedDay
                };
            }

            if (isGameOver)
            {
                gameModelStatistic.TotalPlayed++;
            }
            else
            {
                gameModelStatistic.TotalStarted++;
            }

            if (gameModelStatistic.LastDay != lastPlayedDay)
            {
                gameModelStatistic.DaysPlayed++;
            }

            gameModelStatistic.LastDay = lastPlayedDay;

            if (boardComposition.Extension == GameExtension.Con2)
            {
                gameModelStatistic.OdoPlayed++;
            }

            SaveGameStatsV2(props, gameStatistic);

            props["LastPlayedDay"] = lastPlayedDay;
            props["LastPoints"] = points;

            // A score of 100 or more also stamps "LastDay100Plus" with the day.
            if (points >= 100)
            {
                props["LastDay100Plus"] = lastPlayedDay;
            }

            _ = Application.Current.SavePropertiesAsync();

            return gameStatistic;
        }

        private static GameStatistic? LoadGameStatsV2(string? setting)
        {
            if (setting == null)
            {
                return null;
            }

            try
            {
                // Any parse failure is swallowed and reported as null.
                return JsonConvert.DeserializeObject<GameStatistic>(setting);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static void SaveGameStatsV2(IDictionary<string, object> props, GameStatistic? gameStatistic)
        {
            if (gameStatistic == null)
            {
                return;
            }

            // Serialization failures are swallowed, and the previously stored value stays in
            // place.
            try
            {
                var serialized = JsonConvert.SerializeObject(gameStatistic);
                props["GameStatsV1.P1"] = serialized;
            }
            catch (Exception)
            {
            }
        }

        private const int ShortReviewInterval = 7;
        private const int LongReviewInterval = 21;

        /// <summary>
        /// Scores under 25 never prompt. The first qualifying call with no stored review day only
        /// stores today and returns false, so the earliest prompt comes one interval later. With no
        /// stored interval, the short one of 7 days applies. Example: a last review 10 days ago
        /// returns true with interval 7 and false with interval 21.
        /// </summary>
        public static bool IsTimeForReview(int score)
        {
            if (score < 25)
            {
                return false;
            }

            var props = Application.Current.Properties;

            int? interval = null;

            if (props.ContainsKey("ReviewInterval"))
            {
                interval = (int)props["ReviewInterval"];
            }

            interval ??= ShortReviewInterval;

            var today = DateTime.Today;

            DateTime? lastReviewDay = null;

            if (props.ContainsKey("LastReviewDay"))
            {
                lastReviewDay = (DateTime)props["LastReviewDay"];
            }
            else
            {
                props["LastReviewDay"] = today;
                _ = Application.Current.SavePropertiesAsync();
                return false;
            }

            TimeSpan? noOfDays = lastReviewDay == null ? null : today - lastReviewDay;

            if (noOfDays != null && noOfDays >= TimeSpan.FromDays(interval.Value))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Restarts the wait from today, with 21 days if useLongInterval is set and 7 days
        /// otherwise.
        /// </summary>
        internal static void SetTimeForReview(bool useLongInterval)
        {
            var today = DateTime.Today;
            var props = Application.Current.Properties;
            props["LastReviewDay"] = today;
            props["ReviewInterval"] = useLongInterval ? LongReviewInterval : ShortReviewInterval;
            _ = Application.Current.SavePropertiesAsync();
        }

        /// <summary>
        /// DaysPlayed and the first and last day fields are kept; only the play and extension
        /// counters go to zero, overall and per model.
        /// </summary>
        internal static void ResetCounter(GameStatistic? gameStatistic)
        {
            if (gameStatistic == null)
            {
                return;
            }

            gameStatistic.TotalPlayed = 0;
            gameStatistic.TotalStarted = 0;
            gameStatistic.OdoPlayed = 0;

            foreach (var gameModelStatistic in gameStatistic.VariantPlayed.Values)
            {
                gameModelStatistic.TotalPlayed = 0;
                gameModelStatistic.TotalStarted = 0;
                gameModelStatistic.OdoPlayed = 0;
            }

            var props = Application.Current.Properties;

            SaveGameStatsV2(props, gameStatistic);

            _ = Application.Current.SavePropertiesAsync();
        }
    }
}
