using MapInfo.Types;

namespace MapInfo.MiPro.Samples.CommandEditor
{
  /// <summary>
  /// The class that the host creates: it hands in itself and its application-data folder, then
  /// opens the editor.
  /// </summary>
  public class CommandEditorAddIn
  {
    private IMapInfoPro _mapInfoApplication;

    /// <summary>
    /// Takes the host and the folder that holds commands.xml and MAPINFOPRO.MNU.
    /// </summary>
    public void Initialize(IMapInfoPro mapInfoApplication, string appDataPath)
    {
      _mapInfoApplication = mapInfoApplication;
      CommandEditorDialog._currentProcessAppDataPath = appDataPath;
    }

    /// <summary>
    /// Loads the commands, then opens the editor; the list reads them when the window loads.
    /// </summary>
    public void ShowCommandEditor()
    {
      if (CommandEditorDialog.InitDialog())
      {
        new CommandEditorDialog(_mapInfoApplication).ShowDialog();
      }
    }
  }
}
