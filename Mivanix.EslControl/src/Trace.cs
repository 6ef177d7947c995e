namespace Mivanix.EslControl
{
    /// <summary>
    /// Write goes to the diagnostics trace listeners, while WriteLine and WriteLineIf print to the
    /// console only, so the two outputs end up in different places.
    /// </summary>
    public class Trace
    {
        /// <summary>
        /// Write information
        /// </summary>
        public static void Write(string message)
        {
            System.Diagnostics.Trace.Write(message);
        }

        /// <summary>
        /// write information when condition is true
        /// </summary>
        public static void WriteLineIf(bool condition, string message)
        {
            if (condition)
                WriteLine(message);
        }

        /// <summary>
        /// write line to console
        /// </summary>
        public static void WriteLine(string message)
        {
            Console.WriteLine(message);
        }
    }
}
