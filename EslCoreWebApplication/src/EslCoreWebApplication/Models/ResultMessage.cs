/*
 * Each arity inherits from the next smaller one and adds a single read-only property. Its
 * constructor passes the earlier items down the chain. As a result, a ResultMessage<T1, T2> can be
 * used wherever a ResultMessage<T1> is expected, and the items are fixed once constructed.
 */
namespace EslCoreWebApplication.Models
{
    /// <summary>
    /// An answer of one to four values, sent as JSON {item1, item2, ...}.
    /// </summary>
    public class ResultMessage<T1>
    {
        public ResultMessage(T1 item1) { Item1 = item1; }
        public T1 Item1 { get; }
    }

    public class ResultMessage<T1, T2> : ResultMessage<T1>
    {
        public ResultMessage(T1 item1, T2 item2) : base(item1) { Item2 = item2; }
        public T2 Item2 { get; }
    }

    public class ResultMessage<T1, T2, T3> : ResultMessage<T1, T2>
    {
        public ResultMessage(T1 item1, T2 item2, T3 item3) : base(item1, item2) { Item3 = item3; }
        public T3 Item3 { get; }
    }

    public class ResultMessage<T1, T2, T3, T4> : ResultMessage<T1, T2, T3>
    {
        public ResultMessage(T1 item1, T2 item2, T3 item3, T4 item4) : base(item1, item2, item3) { Item4 = item4; }
        public T4 Item4 { get; }
    }
}
