namespace Mivanix.EslControl
{
    /// <summary>A thread-safe first-in first-out buffer of received bytes.</summary>
    public class ByteBuffer
    {
        private readonly Queue<byte> _bytes = new Queue<byte>();

        public int Count
        {
            get { lock (_bytes) return _bytes.Count; }
        }

        public void Enqueue(byte[] data, int offset, int count)
        {
            lock (_bytes)
                for (int i = 0; i < count; i++)
                    _bytes.Enqueue(data[offset + i]);
        }

        /// <summary>Moves count bytes (fewer if fewer are buffered) into buffer at offset; returns how many.</summary>
        public int Dequeue(byte[] buffer, int offset, int count)
        {
            lock (_bytes)
            {
                int n = Math.Min(count, _bytes.Count);
                for (int i = 0; i < n; i++)
                    buffer[offset + i] = _bytes.Dequeue();
                return n;
            }
        }

        public void Clear()
        {
            lock (_bytes) _bytes.Clear();
        }
    }
}
