namespace Mivanix.EslControl
{
    /// <summary>
    /// The transmit queue of a base station: commands leave in order; a label's commands can be
    /// purged when the label goes away.
    /// </summary>
    internal class CommandQueue
    {
        private readonly LinkedList<Cmd> _list = new LinkedList<Cmd>();

        public int Count
        {
            get { lock (_list) return _list.Count; }
        }

        public void Enqueue(Cmd cmd)
        {
            lock (_list) _list.AddLast(cmd);
        }

        /// <summary>The oldest command, or null when the queue is empty.</summary>
        public Cmd Peek()
        {
            lock (_list) return _list.First?.Value;
        }

        /// <summary>Removes the given command (normally the one Peek returned).</summary>
        public void Dequeue(Cmd cmd)
        {
            lock (_list) _list.Remove(cmd);
        }

        public void Clear()
        {
            lock (_list) _list.Clear();
        }

        /// <summary>Drops every queued label command addressed to mac.</summary>
        public void Purge(MAC_Address mac)
        {
            lock (_list)
            {
                for (var node = _list.First; node != null;)
                {
                    var next = node.Next;
                    if (node.Value is EslCmd e && new MAC_Address(e.mac).Int64 == mac.Int64)
                        _list.Remove(node);
                    node = next;
                }
            }
        }
    }
}
