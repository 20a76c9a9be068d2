/*
 * Pair and Triple hold two or three values in public, changeable fields set by their constructors.
 * Being classes, they are compared by reference, not by their field values.
 */
using System.Collections.Generic;

    /// <summary>
    /// Like KeyValuePair, but readable
    /// </summary>
    public class Pair<T1, T2>
    {
        public T1 x;
        public T2 y;

        public Pair(T1 x, T2 y)
        {
            this.x = x;
            this.y = y;
        }
    }
 public class Triple<T1, T2, T3>
    {
        public T1 x;
        public T2 y;
        public T3 z;

        public Triple(T1 x, T2 y, T3 z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }
