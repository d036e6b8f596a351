/*
 * A leaderboard entry: a user name, a score and its rank.
 */
namespace FenbeVel.FitMate.Forms.Models
{
    public class HighScore
    {
        public string UserName { get; set; }
        public int Score { get; set; }
        public int ScoreRank { get; set; }
    }
}
