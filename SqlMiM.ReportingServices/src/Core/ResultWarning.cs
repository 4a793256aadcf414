/*
 * Holds one export outcome: a type, an optional exception and a message, kept in plain fields with
 * no checks. The RS export calls return it, and the view models wrap it for display.
 */
using System;

namespace SqlMiM.ReportingServices.Core
{
    public class ResultWarning
    {
        private ResultWarningType type;
        private Exception exception;
        private string message;

        public ResultWarningType Type
        {
            get { return type; }
            set { type = value; }
        }

        public Exception Exception
        {
            get { return exception; }
            set { exception = value; }
        }

        public string Message
        {
            get { return message; }
            set { message = value; }
        }
    }
}
