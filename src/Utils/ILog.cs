/*
 * Logging contract whose four Log overloads take a level with a message, an exception, both, or
 * format arguments.
 */
using System;

namespace MediaController.Utils
{
  public interface ILog
  {
    void Log(LogLevel level, String message);
    void Log(LogLevel level, Exception e);
    void Log(LogLevel level, String message, Exception e);
    void Log(LogLevel level, String format, params Object[] args);

    LogLevel Level
    {
      get;
    }
  }
}
