// Stands in for the desktop host program: it loads the add-in, hands it a host and its
// application-data folder, and opens the editor. Notifications go to standard output.
using System;
using System.IO;
using MapInfo.MiPro.Samples.CommandEditor;
using MapInfo.Types;

namespace Host
{
  public class Program
  {
    [STAThread]
    public static void Main(string[] args)
    {
      var appDataPath = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AppData");
      var addIn = new CommandEditorAddIn();
      addIn.Initialize(new ConsoleMapInfoPro(), appDataPath);
      addIn.ShowCommandEditor();
    }
  }

  public class ConsoleMapInfoPro : IMapInfoPro
  {
    public void ShowNotification(NotificationObject notification)
    {
      Console.WriteLine(notification.Title + ": " + notification.Message);
    }
  }
}
