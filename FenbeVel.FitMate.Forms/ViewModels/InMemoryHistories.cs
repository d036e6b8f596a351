using System.Collections.Generic;

namespace FenbeVel.FitMate.Forms.ViewModels
{
    public static class InMemoryHistories
    {
        public const int MAX_HISTORY_IN_MEMORY = 500;
        private static ExerciseNameViewModel[] urls = new ExerciseNameViewModel[MAX_HISTORY_IN_MEMORY + 2];
        private static readonly Dictionary<string, int> historyUrlsIndexMap = new Dictionary<string, int>();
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
                return urls.Length - startIndexInclusive + endIndexExclusive;
            }
        }

        public static ExerciseNameViewModel Get(int index)
        {
            if (index < 0 || index >= Size) return null;
            var trueIndex = (startIndexInclusive + index) % urls.Length;
            return urls[trueIndex];
        }

        public static void InsertAtEnd(ExerciseNameViewModel item)
        {
            if (item == null || string.IsNullOrWhiteSpace(item.Text) || historyUrlsIndexMap.ContainsKey(item.Text)) return;
            var oldSize = Size;
            urls[endIndexExclusive] = item;
            historyUrlsIndexMap[item.Text] = endIndexExclusive;
            endIndexExclusive = (endIndexExclusive + 1) % urls.Length;
            if (oldSize == MAX_HISTORY_IN_MEMORY)
            {
                historyUrlsIndexMap.Remove(urls[startIndexInclusive].Text);
                urls[startIndexInclusive] = null;
                startIndexInclusive = (startIndexInclusive + 1) % urls.Length;
                if (LastSearchedIndex > 0) LastSearchedIndex--;
                if (FirstSearchedIndex > 0) FirstSearchedIndex--;
            }
        }

        public static void InsertAtEnd(IEnumerable<ExerciseNameViewModel> items, int count)
        {
            var oldSize = Size;
            if (oldSize + count > MAX_HISTORY_IN_MEMORY)
            {
                if (LastSearchedIndex > (MAX_HISTORY_IN_MEMORY - count)) LastSearchedIndex = MAX_HISTORY_IN_MEMORY - count;
                if (FirstSearchedIndex > (MAX_HISTORY_IN_MEMORY - count)) FirstSearchedIndex = MAX_HISTORY_IN_MEMORY - count;
                for (var cut = oldSize + count - MAX_HISTORY_IN_MEMORY; cut > 0 && Size > 0; cut--)
                {
                    endIndexExclusive = (endIndexExclusive - 1 + urls.Length) % urls.Length;
                    historyUrlsIndexMap.Remove(urls[endIndexExclusive].Text);
                    urls[endIndexExclusive] = null;
                }
            }
            foreach (var item in items)
            {
                InsertAtEnd(item);
            }
        }

        public static void InsertAtStart(ExerciseNameViewModel item)
        {
            if (item == null || string.IsNullOrWhiteSpace(item.Text) || historyUrlsIndexMap.ContainsKey(item.Text)) return;
            var oldSize = Size;
            startIndexInclusive = (startIndexInclusive - 1) % urls.Length;
            if (startIndexInclusive < 0) startIndexInclusive += urls.Length;
            urls[startIndexInclusive] = item;
            historyUrlsIndexMap[item.Text] = startIndexInclusive;
            if (oldSize == MAX_HISTORY_IN_MEMORY)
            {
                endIndexExclusive = (endIndexExclusive - 1) % urls.Length;
                if (endIndexExclusive < 0) endIndexExclusive += urls.Length;
                historyUrlsIndexMap.Remove(urls[endIndexExclusive].Text);
                urls[endIndexExclusive] = null;
            }
            if (LastSearchedIndex < Size - 1) LastSearchedIndex++;
            if (FirstSearchedIndex < Size - 1) FirstSearchedIndex++;
        }
    }
}
