/*
 * Keeps up to 500 exercise names in a fixed circular buffer, so the oldest or newest entry can be
 * dropped without shifting the array. Names are unique by Text through nameIndexMap, and null or
 * blank names are ignored. Logical position 0 is the start slot. LastSearchedIndex and
 * FirstSearchedIndex hold logical positions and are shifted to follow their entries whenever an
 * insert or eviction moves them.
 */
using System.Collections.Generic;

namespace FenbeVel.FitMate.Forms.ViewModels
{
    public static class InMemoryHistories
    {
        public const int MAX_HISTORY_IN_MEMORY = 500;
        /// <summary>
        /// Two slots above the cap: a full buffer briefly holds 501 entries before eviction, and
        /// end must never reach start, which Size would read as empty.
        /// </summary>
        private static ExerciseNameViewModel[] names = new ExerciseNameViewModel[MAX_HISTORY_IN_MEMORY + 2];
        private static readonly Dictionary<string, int> nameIndexMap = new Dictionary<string, int>();
        private static int endIndexExclusive = 0;
        private static int startIndexInclusive = 0;
        public static volatile int LastSearchedIndex = 0;
        public static volatile int FirstSearchedIndex = -1;

        public static int Size
        {
            get
            {
                if (startIndexInclusive == endIndexExclusive) return 0;
                if (startIndexInclusive < endIndexExclusive) return endIndexExclusive - startIndexInclusive;
                // Wrapped case: with 502 slots, start 500 and end 3, the size is 502 - 500 + 3 =
                // 5.
                return names.Length - startIndexInclusive + endIndexExclusive;
            }
        }

        public static ExerciseNameViewModel Get(int index)
        {
            if (index < 0 || index >= Size) return null;
            // Maps a logical position to a slot: with start 500, index 3 gives 503 % 502 = slot 1.
            var trueIndex = (startIndexInclusive + index) % names.Length;
            return names[trueIndex];
        }

        public static void InsertAtEnd(ExerciseNameViewModel item)
        {
            if (item == null || string.IsNullOrWhiteSpace(item.Text) || nameIndexMap.ContainsKey(item.Text)) return;
            var oldSize = Size;
            names[endIndexExclusive] = item;
            nameIndexMap[item.Text] = endIndexExclusive;
            endIndexExclusive = (endIndexExclusive + 1) % names.Length;
            // When full, the oldest entry is evicted and every position drops by one, so the
            // search positions are decremented.
            if (oldSize == MAX_HISTORY_IN_MEMORY)
            {
                nameIndexMap.Remove(names[startIndexInclusive].Text);
                names[startIndexInclusive] = null;
                startIndexInclusive = (startIndexInclusive + 1) % names.Length;
                if (LastSearchedIndex > 0) LastSearchedIndex--;
                if (FirstSearchedIndex > 0) FirstSearchedIndex--;
            }
        }

        public static void InsertAtEnd(IEnumerable<ExerciseNameViewModel> items, int count)
        {
            var oldSize = Size;
            // Makes room by trimming the newest entries from the end, not the oldest: size 480
            // with count 30 cuts 10 and clamps the search positions to 470. Null, blank or
            // duplicate items are still skipped, so fewer than count may be added.
            if (oldSize + count > MAX_HISTORY_IN_MEMORY)
            {
                if (LastSearchedIndex > (MAX_HISTORY_IN_MEMORY - count)) LastSearchedIndex = MAX_HISTORY_IN_MEMORY - count;
                if (FirstSearchedIndex > (MAX_HISTORY_IN_MEMORY - count)) FirstSearchedIndex = MAX_HISTORY_IN_MEMORY - count;
                for (var cut = oldSize + count - MAX_HISTORY_IN_MEMORY; cut > 0 && Size > 0; cut--)
                {
                    endIndexExclusive = (endIndexExclusive - 1 + names.Length) % names.Length;
                    nameIndexMap.Remove(names[endIndexExclusive].Text);
                    names[endIndexExclusive] = null;
                }
            }
            foreach (var item in items)
            {
                InsertAtEnd(item);
            }
        }

        public static void InsertAtStart(ExerciseNameViewModel item)
        {
            if (item == null || string.IsNullOrWhiteSpace(item.Text) || nameIndexMap.ContainsKey(item.Text)) return;
            var oldSize = Size;
            // C# % keeps the sign, so start 0 gives -1, which is corrected to 501.
            startIndexInclusive = (startIndexInclusive - 1) % names.Length;
            if (startIndexInclusive < 0) startIndexInclusive += names.Length;
            names[startIndexInclusive] = item;
            nameIndexMap[item.Text] = startIndexInclusive;
            if (oldSize == MAX_HISTORY_IN_MEMORY)
            {
                endIndexExclusive = (endIndexExclusive - 1) % names.Length;
                if (endIndexExclusive < 0) endIndexExclusive += names.Length;
                nameIndexMap.Remove(names[endIndexExclusive].Text);
                names[endIndexExclusive] = null;
            }
            // Every existing entry moved up one position; the cap keeps the search positions below
            // Size.
            if (LastSearchedIndex < Size - 1) LastSearchedIndex++;
            if (FirstSearchedIndex < Size - 1) FirstSearchedIndex++;
        }
    }
}
