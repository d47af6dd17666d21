/*
 * Wraps an enum value so that it can be enumerated as the set of defined members whose bits are
 * all set, and converts implicitly to and from the raw enum. FromEnumerable does the reverse by
 * OR-ing members into one value. Both directions go through Int32, so the enum must be int-backed.
 */
namespace GlobalTriggers
{
    using System;
    using System.Collections.Generic;

    public struct EnumEnumerator<T> : IEnumerable<T> where T : struct
    {
        private T _value;
        
        public EnumEnumerator( T value )
        {
            this._value = value;
        }

        public T Value
        {
            get { return _value; }
            set { _value = value; }
        }

        public static implicit operator T(EnumEnumerator<T> e)
        {
            return e._value;
        }

        public static implicit operator EnumEnumerator<T>(T e)
        {
            return new EnumEnumerator<T>(e);
        }

        public static EnumEnumerator<T> FromEnumerable(IEnumerable<T> e)
        {
            int result = 0;
            // An empty sequence yields zero converted to T. Members 1 and 4 yield 5.
            foreach (T x in e)
            {
                result |= Convert.ToInt32(x);
            }

            return (T)Enum.ToObject(typeof(T), result);
        }

        public IEnumerable<T> AllPossibleValues
        {
            get
            {
                // T is only constrained to struct, so the enum check happens at run time. Because
                // this is an iterator, the exception surfaces on the first MoveNext, not when the
                // property is read.
                if ((typeof(T)).IsSubclassOf(typeof(System.Enum)))
                {
                    // The cast to int[] requires the enum's underlying type to be int.
                    int[] values = (int[])Enum.GetValues(typeof(T));

                    foreach (int item in values)
                    {
                        yield return (T)Enum.ToObject(typeof(T), item);
                    }
                }
                else
                {
                    throw new Exception("Must be an Enum");
                }

            }
        }   

        #region IEnumerable<T> Members

        IEnumerator<T> System.Collections.Generic.IEnumerable<T>.GetEnumerator()
        {
            if ((typeof(T)).IsSubclassOf(typeof(System.Enum)))
            {
                int[] values = (int[])Enum.GetValues(typeof(T));

                // The bit test below compares each member against this integer form of the wrapped
                // value.
                int selected = Convert.ToInt32(_value);

                foreach (int item in values)
                {
                    // Zero members never match, and a member matches only if all of its bits are
                    // set, so selected 5 with members 1, 2, 4 and 6 yields 1 and 4.
                    if (item != 0 && (item & selected) == item)
                    {
                        yield return (T)Enum.ToObject(typeof(T), item);
                    }
                }
            }
            else
            {
                throw new Exception("Must be an Enum");
            }
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            // The non-generic enumerator reuses the generic bit-matching iterator.
            return ((IEnumerable<T>)this).GetEnumerator();
        }

        #endregion

        #region ToString() Override
        public override string ToString()
        {
            return _value.ToString();
        }
        #endregion
    }
} // EnumEnumerator
