using System;
using System.Collections.Generic;

// Comparers for a SortedList that must hold equal keys: they never answer "equal", so Add
// never finds a duplicate; an equal key goes after the ones already there.
public class DuplicateKeyComparerHighToLow<T> : IComparer<T> where T : IComparable {
    public int Compare(T x, T y) {
        int result = y.CompareTo(x);
        if (result == 0) {
            return -1;
        }
        return result;
    }
}

public class DuplicateKeyComparerLowToHigh<T> : IComparer<T> where T : IComparable {
    public int Compare(T x, T y) {
        int result = x.CompareTo(y);
        if (result == 0) {
            return -1;
        }
        return result;
    }
}
