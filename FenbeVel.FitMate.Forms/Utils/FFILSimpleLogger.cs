/*
 * Adapts FFImageLoading's IMiniLogger to console output. Debug and error messages are written the
 * same way. The exception overload appends ex.ToString() after "::" and goes through the
 * single-argument Error.
 */
using FFImageLoading.Helpers;
using System;

namespace FenbeVel.FitMate.Forms.Utils
{
    public class FFILSimpleLogger : IMiniLogger
    {
        public void Debug(string message)
        {
            Console.WriteLine(message);
        }

        public void Error(string errorMessage)
        {
            Console.WriteLine(errorMessage);
        }

        public void Error(string errorMessage, Exception ex)
        {
            Error(errorMessage + "::" + ex.ToString());
        }
    }
}
