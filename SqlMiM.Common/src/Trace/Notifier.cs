using System;

namespace SqlMiM.Common.Trace
{
    /// <summary>
    /// Hands the errors that services catch to whoever shows them to the user.
    /// </summary>
    public class Notifier
    {
        static readonly Notifier current = new Notifier();

        public static Notifier Current
        {
            get { return current; }
        }

        /// <summary>
        /// Raised on the thread that notifies.
        /// </summary>
        public event Action<Exception> Notified;

        public void Notify(Exception exception)
        {
            System.Diagnostics.Trace.WriteLine(exception);
            Action<Exception> handler = Notified;
            if (handler != null)
                handler(exception);
        }
    }
}
