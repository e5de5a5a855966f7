// Stands in for the host program's API: the host hands its own implementation to the add-in.
namespace MapInfo.Types
{
  public interface IMapInfoPro
  {
    void ShowNotification(NotificationObject notification);
  }
}
