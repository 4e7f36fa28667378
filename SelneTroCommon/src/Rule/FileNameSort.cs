/*
 * Comparers that order strings by Shlwapi's StrCmpLogicalW, which compares runs of digits by their
 * numeric value. FileNameSort maps each item to a string through a caller-supplied function and
 * negates the result for descending order. FileNameComparer compares raw strings directly.
 */
using SelneTro.Common.Utls;
using System;
using System.Collections;
using System.Collections.Generic;

namespace SelneTro.Common.Rule
{
    public class FileNameSort<T> : IComparer<T>
    {
        readonly SortByType _orderByType;
        public Func<int, T, string> _sortNameFunc { get; set; }

        public FileNameSort(SortByType orderByType)
        {
            _orderByType = orderByType;
        }
        public FileNameSort(SortByType orderByType, Func<int, T, string> sortNameFunc)
        {
            _orderByType = orderByType;
            _sortNameFunc = sortNameFunc;
        }

        /// <summary>
        /// With no function set, every item maps to an empty string, so all non-null items compare
        /// as equal.
        /// </summary>
        private string GetSortName(int xy, T item)
        {
            if (_sortNameFunc == null) return string.Empty;
            return _sortNameFunc(xy, item);
        }

        public int Compare(T x, T y)
        {
            // Null items sort first in both directions, because the descending negation below is
            // never applied to them.
            if (x == null && y == null) return 0;
            if (x == null) return -1;
            if (y == null) return 1;
            // The first argument tells the function whether the item is the left (0) or the right
            // (1) operand.
            string X = GetSortName(0, x);
            string Y = GetSortName(1, y);

            if (_orderByType == SortByType.OrderByASC)
                return WinAPIUtl.ComparerStrSort(X, Y);
            return -WinAPIUtl.ComparerStrSort(X, Y);
        }

    }
    //排序
    public class FileNameComparer : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            return WinAPIUtl.ComparerStrSort(x, y);
        }
    }

}
