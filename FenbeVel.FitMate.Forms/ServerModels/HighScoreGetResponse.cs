/*
 * High-score reply: a Top list that starts empty and a single Mine entry that is null unless set.
 */
using System.Collections.Generic;
using FenbeVel.FitMate.Forms.Models;

namespace FenbeVel.FitMate.Forms.ServerModels
{
    public class HighScoreGetResponse
    {
        public List<HighScore> Top { get; set; } = new List<HighScore>();
        public HighScore Mine { get; set; }
    }
}
