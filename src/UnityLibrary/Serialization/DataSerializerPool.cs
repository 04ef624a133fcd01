using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityLibrary.Serialization
{
    /// <summary>
    /// Reuses JSON serializers for response texts. Replies may be parsed on worker threads while
    /// serializers are freed on the main thread, so the pool is locked.
    /// </summary>
    public class DataSerializerPool
    {
        private readonly object gate = new object();
        private readonly List<IControlledDataSerializer> free = new List<IControlledDataSerializer>();
        private int length;
        private int occupiedCount;

        public int OccupiedCount
        {
            get { lock (gate) { return occupiedCount; } }
        }

        /// <summary>
        /// Serializers created so far, free or occupied.
        /// </summary>
        public int Length
        {
            get { lock (gate) { return length; } }
        }

        /// <summary>
        /// Null when the data cannot be read; the serializer then goes straight back to the pool.
        /// </summary>
        public IControlledDataSerializer OccupyAndBeginReadingSerializer(string data)
        {
            IControlledDataSerializer serializer;
            lock (gate)
            {
                if (free.Count > 0)
                {
                    serializer = free[free.Count - 1];
                    free.RemoveAt(free.Count - 1);
                }
                else
                {
                    serializer = new JsonStreamDataSerializer();
                    length++;
                }
                occupiedCount++;
            }
            using (var reader = new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(data ?? string.Empty))))
            {
                if (serializer.BeginReading(reader))
                {
                    return serializer;
                }
            }
            FreeSerializer(serializer);
            return null;
        }

        public void FreeSerializer(IControlledDataSerializer serializer)
        {
            if (serializer == null)
            {
                return;
            }
            serializer.EndReading();
            lock (gate)
            {
                if (!free.Contains(serializer))
                {
                    free.Add(serializer);
                    occupiedCount--;
                }
            }
        }
    }
}
