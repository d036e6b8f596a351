/*
 * One row of the high score list. It is either a user's name, rank and point text built from a
 * HighScore, or an ellipsis row when no item is given.
 */
using FenbeVel.FitMate.Forms.Models;
using FenbeVel.FitMate.Forms.Resources;

namespace FenbeVel.FitMate.Forms.ViewModels
{
    public class HighscoreRowViewModel : ABaseBaseViewModel
    {
        private bool isEllipsis;
        private string userName;
        private string score;
        private int scoreRank;

        /// <summary>
        /// A null item makes the ellipsis row that HighscoreViewModel places between the top scores
        /// and the user's own rank. Fields are set directly, without change events, because nothing
        /// is bound yet.
        /// </summary>
        public HighscoreRowViewModel(HighScore item)
        {
            if (item == null)
            {
                isEllipsis = true;
            }
            else
            {
                userName = item.UserName;
                // Only scores above 1 use the plural label: 5 gives "5" plus Pts, while 1 or 0
                // gives Pt.
                score = item.Score.ToString() + (item.Score > 1 ? AppResources.Pts : AppResources.Pt);
                scoreRank = item.ScoreRank;
            }
        }

        /// <summary>
        /// This setter and the others below raise change events only when the value differs.
        /// </summary>
        public bool IsEllipsis
        {
            get => isEllipsis;
            set
            {
                if (isEllipsis != value)
                {
                    isEllipsis = value;
                    OnPropertyChanged(nameof(IsEllipsis));
                }
            }
        }

        public string UserName
        {
            get => userName;
            set
            {
                if (userName != value)
                {
                    userName = value;
                    OnPropertyChanged(nameof(UserName));
                }
            }
        }

        public string Score
        {
            get => score;
            set
            {
                if (score != value)
                {
                    score = value;
                    OnPropertyChanged(nameof(Score));
                }
            }
        }

        public int ScoreRank 
        {
            get => scoreRank;
            set
            {
                if (scoreRank != value)
                {
                    scoreRank = value;
                    OnPropertyChanged(nameof(ScoreRank));
                }
            }
        }
    }
}
