using System.Collections;

namespace java.util
{
    public class Vector : ArrayList
    {
        public void addElement(object o)
        {
            Add(o);
        }

        /// <summary>
        /// Removes the first occurrence only; returns false when the element is absent.
        /// </summary>
        public bool removeElement(object o)
        {
            int i = IndexOf(o);
            if (i < 0)
            {
                return false;
            }
            RemoveAt(i);
            return true;
        }

        public void removeAllElements()
        {
            Clear();
        }
    }
}
