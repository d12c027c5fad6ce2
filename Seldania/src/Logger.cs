/*
 * Writes an exception, optionally preceded by a formatted action line, to the platform console.
 */
namespace Seldania
{
    using System;
    using System.Text;

    public class Logger : Initializable, ILogger
    {
        public void LogException(Exception exception, string action = null, params object[] args)
        {
            try
            {
                var message = new StringBuilder();

                if (action != null)
                {
                    // action is treated as a format string, so braces in it must match args; a
                    // FormatException here is swallowed below.
                    message.AppendFormat(action, args);
                    message.AppendLine();
                }

                message.AppendLine(exception.ToString());

                _serviceLocator.Platform.WriteConsole(message.ToString());
            }
            catch (Exception)
            {
            }
        }
    }
}
