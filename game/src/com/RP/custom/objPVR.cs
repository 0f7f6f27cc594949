using System.Collections.Generic;

namespace com.RP.custom
{
    /// <summary>
    /// The rewind recorder: a bounded stack of snapshots. Once it holds capacity snapshots, each
    /// new one drops the oldest; pop hands them back newest first.
    /// </summary>
    public class objPVR
    {
        private LinkedList<object> snapshots = new LinkedList<object>();
        private int capacity;

        public objPVR(int capacity)
        {
            this.capacity = capacity;
        }

        public void add(object snapshot)
        {
            snapshots.AddLast(snapshot);
            if (snapshots.Count > capacity)
                snapshots.RemoveFirst();
        }

        /// <summary>
        /// Returns null when the recorder is empty.
        /// </summary>
        public object pop()
        {
            if (snapshots.Count == 0)
                return null;
            object last = snapshots.Last.Value;
            snapshots.RemoveLast();
            return last;
        }

        public int getLenght()
        {
            return snapshots.Count;
        }
    }
}
