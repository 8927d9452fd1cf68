/*
 * Formats each message with a local timestamp to the millisecond and its level name, then writes
 * it to System.Diagnostics.Trace, where any configured trace listeners receive it.
 */
using System;
using System.Diagnostics;

namespace ToolsBag.SysLog
{
    /// <summary>
    /// 日志输出：每条消息带时间和级别，写到System.Diagnostics.Trace
    /// </summary>
    public static class LogMessager
    {
        public enum LogMessageType
        {
            Info,
            Error
        }

        public static void WriteInfo(string message)
        {
            Write(message, LogMessageType.Info);
        }

        public static void Write(string message, LogMessageType messageType)
        {
            Trace.WriteLine(string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}", DateTime.Now, messageType, message));
        }
    }
}
