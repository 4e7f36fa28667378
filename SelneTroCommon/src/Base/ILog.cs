/*
 * Contract for writing one log entry of a given type, optionally with an exception.
 */
using System;
using SelneTro.Common.Log4Net;

namespace SelneTro.Common.Base
{
   public interface ILog
    {
       void Log(LogType logType, string logContent, Exception ex = null);
    }
}
