using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;

namespace RensaTix.Helpers
{
    // ObservableCollection 에 대한 확장 메서드들
    public static class ObservableCollectionExtensions
    {
        // 기본 오버로드: 비교자 사용
        public static void Sort<T>(this ObservableCollection<T> collection, Comparison<T> comparison)
        {
            if (collection.Count <= 1) 
                return;
            // Sorts a copy, then moves each item into place so bound views receive Move
            // notifications instead of a reset.
            var list = collection.ToList();
            list.Sort(comparison); // List.Sort 사용
            for (int i = 0; i < list.Count; i++)
            {
                T item = list[i];
                // The search starts at i, past the items already placed, so equal items are each
                // moved once.
                int oldIndex = collection.ToList().IndexOf(item, i);
                if (oldIndex != i)
                {
                    collection.Move(oldIndex, i);
                }
            }
        }

        // 편의 오버로드: keySelector + descending 옵션
        public static void SortBy<T, TKey>(this ObservableCollection<T> collection,
                                           Func<T, TKey> keySelector,
                                           bool descending = false,
                                           IComparer<TKey> comparer = null)
        {
            if (comparer == null) 
                comparer = Comparer<TKey>.Default;

            collection.Sort((a, b) =>
            {
                int result = comparer.Compare(keySelector(a), keySelector(b));
                // Negating the result reverses the order: a comparison result of 1 for (a, b)
                // becomes -1, which puts a first.
                return descending ? -result : result;
            });
        }
    }
}
