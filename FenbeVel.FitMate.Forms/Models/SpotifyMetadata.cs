/*
 * Plain holder for the current song title, its artists and whether it is playing.
 */
namespace FenbeVel.FitMate.Forms.Models
{
    public class SpotifyMetadata
    {
        public string Song { get; set; }
        public string Artists { get; set; }
        public bool IsPlaying { get; set; }
    }
}
