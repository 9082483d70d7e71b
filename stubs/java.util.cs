// Stand-in for the two java.util types of the J# runtime that the 1-Wire API hands back.
using System.Collections.Generic;

namespace java.util
{
    public class Enumeration
    {
        private readonly Queue<object> _elements;

        public Enumeration(IEnumerable<object> elements)
        {
            _elements = new Queue<object>(elements);
        }

        public object nextElement()
        {
            return _elements.Dequeue();
        }
    }

    public class Calendar
    {
        private readonly long _millis;

        public Calendar(long millis)
        {
            _millis = millis;
        }

        public long getTimeInMillis()
        {
            return _millis;
        }
    }
}
