/*
 * Log levels with implicit values from OFF (0) up to ALL (5).
 */
namespace MediaController.Utils
{
  public enum LogLevel
  {
    OFF,
    CRITICAL,
    WARNING,
    INFO,
    DEBUG,
    ALL
  }
}
