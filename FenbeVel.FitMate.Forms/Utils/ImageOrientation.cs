/*
 * Five placements of an image: left, top, right, bottom or centered.
 */
namespace FenbeVel.FitMate.Forms.Utils
{
    public enum ImageOrientation
    {
        ImageToLeft, ImageOnTop, ImageToRight, ImageOnBottom, ImageCentered
    }
}
