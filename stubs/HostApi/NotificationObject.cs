// Stands in for the host program's API: what the add-in asks the host to show as a notification.
using System.Windows;

namespace MapInfo.Types
{
  public enum NotificationType
  {
    Normal
  }

  public class NotificationObject
  {
    public NotificationType Type { get; set; }
    public string Title { get; set; }
    public string Message { get; set; }
    /// <summary>How long the notification shows, in milliseconds.</summary>
    public int TimeToShow { get; set; }
    public Point NotificationLocation { get; set; }
  }
}
