/*
 * Converts ExerciseTrainingOrder values to and from localized text in three forms: a capitalised
 * description, a short name and an explanation. Each switch falls back to the Station text for any
 * value that is not listed.
 */
using FenbeVel.FitMate.Forms.Models;
using FenbeVel.FitMate.Forms.Resources;

namespace FenbeVel.FitMate.Forms.Utils
{
    public static class ExerciseOrderExtension
    {
        public static string GetDescription(this ExerciseTrainingOrder input)
        {
            switch (input)
            {
                case ExerciseTrainingOrder.Circuit:
                    return AppResources.CircuitCap;
                case ExerciseTrainingOrder.Station:
                    return AppResources.StationCap;
            }

            // Any value other than Circuit or Station also gets the Station text.
            return AppResources.StationCap;
        }
        public static string GetShortDescription(this ExerciseTrainingOrder input)
        {
            switch (input)
            {
                case ExerciseTrainingOrder.Circuit:
                    return AppResources.Circuit;
                case ExerciseTrainingOrder.Station:
                    return AppResources.Station;
            }

            return AppResources.Station;
        }

        /// <summary>
        /// Only the exact capitalised Circuit text from GetDescription maps back to Circuit, using
        /// ordinal, case-sensitive equality. The short Circuit text, and any other string, yields
        /// Station.
        /// </summary>
        public static ExerciseTrainingOrder FromDescription(string input)
        {
            if (input == AppResources.CircuitCap) return ExerciseTrainingOrder.Circuit;

            return ExerciseTrainingOrder.Station;
        }

        public static string GetExplanation(this ExerciseTrainingOrder input)
        {
            switch (input)
            {
                case ExerciseTrainingOrder.Circuit:
                    return AppResources.CircuitVerticalExplain;
                case ExerciseTrainingOrder.Station:
                    return AppResources.StationHorizontalExplain;
            }

            return AppResources.StationHorizontalExplain;
        }
    }
}
