/*
 * Loads the command list from commands.xml in the app data folder twice, once as a working list
 * that the dialog edits and once as a baseline of what is already in the menu file. The user edits
 * the working list in a searchable list view, and Update writes only the changed fields into the
 * menu file by merging an XML diff. InitDialog must run after _currentProcessAppDataPath is set
 * and before the dialog is built, since the constructor and every handler read the static lists
 * and the path. Update snapshots the baseline, builds the diff (which moves the baseline forward)
 * and merges it. On failure it puts back both the file bytes and the baseline. Restore copies the
 * one-time backup over the menu file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Data;
using System.Xml.Schema;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using MapInfo.Commands;
using MapInfo.Types;

namespace MapInfo.MiPro.Samples.CommandEditor
{
  /// <summary>
  /// Interaction logic for CommandEditorDialog.xaml
  /// </summary>
  public partial class CommandEditorDialog : INotifyPropertyChanged
  {
    #region Private members
    /// <summary>
    /// Folder holding commands.xml, the menu file and its backup. If it is still null, Path.Combine
    /// throws, and InitDialog then returns false.
    /// </summary>
    internal static string _currentProcessAppDataPath;
    private const string CommandsXmlFile = "commands.xml";
    internal const string MnuFile = "MAPINFOPRO.MNU";
    /// <summary>
    /// Created only when absent, so it keeps the menu file as it was before the first update made
    /// through this dialog. OnRestoreCommand copies it back.
    /// </summary>
    private const string MnuBackupFile = "MAPINFOPRO.MNU_BACKUP";
    private bool _isAdvancedSectionEnabled;
    #endregion

    /// <summary>
    /// Working list that the UI edits. GetDiffXml pairs it with BackUpCommandsData by index, so
    /// both lists must have the same count and order.
    /// </summary>
    public static List<MapInfoProCommand> MapInfoCommandsData { get; private set; }
    /// <summary>
    /// Baseline that holds the values last written to the menu file. GetDiffXml moves changed
    /// entries into it, and a failed update rolls it back.
    /// </summary>
    public static List<MapInfoProCommand> BackUpCommandsData { get; private set; }
    /// <summary>
    /// Toggled by OnShowAdvCommand. OnPropertyChanged lets bindings on this property update.
    /// </summary>
    public bool IsAdvancedSectionEnabled
    {
      get { return _isAdvancedSectionEnabled; }
      internal set
      {
        _isAdvancedSectionEnabled = value;
        OnPropertyChanged();
      }
    }

    private readonly IMapInfoPro _mapInfoApplication;

    /// <summary>
    /// Initialize the .NET List based on command Id and ToString for each command
    /// </summary>
    internal static bool InitDialog()
    {
      try
      {
        // The file is read twice so the two lists are separate object graphs. Each read fails on
        // its own: a bad file sets that list to null, but InitDialog still returns true. The
        // constructor and OnUpdateCommand then skip their work.
        var xmlFile = Path.Combine(_currentProcessAppDataPath, CommandsXmlFile);
        if (File.Exists(xmlFile))
        {
          using (var reader = new XmlTextReader(xmlFile))
          {
            // With no resolver, the reader does not fetch external DTDs or entities named in the
            // file.
            reader.XmlResolver = null;
            try
            {
              var s = new XmlSerializer(typeof(List<MapInfoProCommand>));
              BackUpCommandsData = (List<MapInfoProCommand>)s.Deserialize(reader);
            }
            catch
            {
              BackUpCommandsData = null;
            }
          }

          using (var reader = new XmlTextReader(xmlFile))
          {
            reader.XmlResolver = null;
            try
            {
              var s = new XmlSerializer(typeof(List<MapInfoProCommand>));
              MapInfoCommandsData = (List<MapInfoProCommand>)s.Deserialize(reader);
            }
            catch
            {
              MapInfoCommandsData = null;
            }
          }

        }
        else
        {
          // A missing commands.xml is the only failure that shows a message. Any other exception
          // reaching the outer catch returns false silently.
          System.Windows.MessageBox.Show(string.Format(Properties.Resources.KeyGestureEditorDialog_Error_CommandXml, CommandsXmlFile, _currentProcessAppDataPath),
                                              "CommandEditor");
          return false;
        }
      }
      catch
      {
        return false;
      }

      return true;
    }

    #region "UI loaded code"

    #region Constructor and data init methods

    public CommandEditorDialog(IMapInfoPro proInterface)
    {
      RestoreCommand = new DelegateCommand(OnRestoreCommand);
      UpdateCommand = new DelegateCommand(OnUpdateCommand);
      ShowAdvancedCommand = new DelegateCommand(OnShowAdvCommand);

      // The lists are static, so edits from an earlier dialog that were never written are still in
      // MapInfoCommandsData. Copying the baseline over each entry discards them. On the first
      // open, both lists come from the same file, so nothing changes.
      var bkCommands = BackUpCommandsData;
      var commands = MapInfoCommandsData;

      if (bkCommands != null && commands != null && bkCommands.Count == commands.Count)
      {
        for (var i = 0; i < bkCommands.Count; i++)
          DeepCopyMapInfoProCommand(commands[i], bkCommands[i]);
      }

      //Commands are fine.
      _mapInfoApplication = proInterface;

      InitializeComponent();
    }
    #endregion

    #region ValidationRule OnError handling

    /// <summary>
    /// Number of validation errors currently shown. Example: two invalid cells give 2; fixing one
    /// gives 1, and Update stays disabled until the count is 0.
    /// </summary>
    private int _errorCount;

    private void OnErrorEvent(object sender, RoutedEventArgs e)
    {
      // Only ValidationErrorEventArgs are expected, and any other event args throw.
      var args = e as ValidationErrorEventArgs;
      if (args == null)
      {
        throw new Exception("Unexpected event args");
      }

      switch (args.Action)
      {
        case ValidationErrorEventAction.Added:
          _errorCount++;
          break;

        case ValidationErrorEventAction.Removed:
          _errorCount--;
          break;

        default:
          throw new Exception("Unknown action");
      }

      UpdateButton.IsEnabled = _errorCount == 0;
    }

    #endregion
    #endregion

    #region Update mnu and save commands and events

    /// <summary>
    /// Returns null when no pair differs or the lists are null or differ in length. Otherwise it
    /// returns an XmlDocument of the serialized diff nodes.
    /// </summary>
    private XmlDocument GetDiffXml()
    {
      var bkCommands = BackUpCommandsData;
      var commands = MapInfoCommandsData;
      var diffCommand = new List<MapInfoProCommand>();
      if (bkCommands != null && commands != null && bkCommands.Count == commands.Count)
      {
        for (var i = 0; i < bkCommands.Count; i++)
        {
          if (!AreEqualMapInfoProCommand(commands[i], bkCommands[i]))
          {
            diffCommand.Add(GetDiffNode(commands[i], bkCommands[i]));
            // Update in memory bk commands
            if (File.Exists(Path.Combine(_currentProcessAppDataPath, MnuFile)))
            {
              // The baseline moves forward only when the menu file exists, so a missing file
              // leaves the edits pending. This runs before the merge, which is why OnUpdateCommand
              // keeps a snapshot to undo it.
              DeepCopyMapInfoProCommand(bkCommands[i], commands[i]);
            }
          }
        }
      }

      XmlDocument xmlDoc = null;
      if (diffCommand.Any())
      {
        // Serialize the modified menu commands
        using (MemoryStream stream = new MemoryStream())
        {
          XmlSerializer serializer = new XmlSerializer(typeof(List<MapInfoProCommand>));
          serializer.Serialize(stream, diffCommand);
          // The stream is rewound so the reader starts at the serialized XML rather than at its
          // end.
          stream.Position = 0;
          XmlReader xmlReader = XmlReader.Create(stream);
          xmlDoc = new XmlDocument();
          xmlDoc.Load(xmlReader);
        }
      }

      return xmlDoc;
    }

    /// <summary>
    /// Checks if two MapInfoProCommands are equal by comparing the underlying structures
    /// </summary>
    /// <returns>True or False</returns>
    private static bool AreEqualMapInfoProCommand(MapInfoProCommand node, MapInfoProCommand compareTo)
    {
      // Nine display fields are compared. Name and MenuId are not compared, so changing only those
      // is not treated as an edit.
      if ((node.DisplayText != compareTo.DisplayText) ||
          (node.KeyGesture != compareTo.KeyGesture) ||
          (node.LargeIcon != compareTo.LargeIcon) ||
          (node.SmallIcon != compareTo.SmallIcon) ||
          (node.MenuItemText != compareTo.MenuItemText) ||
          (node.MenuItemToggleText != compareTo.MenuItemToggleText) ||
          (node.ToolTipDescription != compareTo.ToolTipDescription) ||
          (node.ToolTipDisabledText != compareTo.ToolTipDisabledText) ||
          (node.ToolTipText != compareTo.ToolTipText))
      {
        return false;
      }
      return true;
    }

    /// <summary>
    /// Copies a MapInfoProCommand to another by copying the underlying structures
    /// </summary>
    private static void DeepCopyMapInfoProCommand(MapInfoProCommand copyTo, MapInfoProCommand copyFrom)
    {
      // All eleven fields are copied, including Name and MenuId, which AreEqualMapInfoProCommand
      // ignores.
      copyTo.Name = copyFrom.Name;
      copyTo.DisplayText = copyFrom.DisplayText;
      copyTo.KeyGesture = copyFrom.KeyGesture;
      copyTo.LargeIcon = copyFrom.LargeIcon;
      copyTo.MenuId = copyFrom.MenuId;
      copyTo.MenuItemText = copyFrom.MenuItemText;
      copyTo.MenuItemToggleText = copyFrom.MenuItemToggleText;
      copyTo.SmallIcon = copyFrom.SmallIcon;
      copyTo.ToolTipDescription = copyFrom.ToolTipDescription;
      copyTo.ToolTipDisabledText = copyFrom.ToolTipDisabledText;
      copyTo.ToolTipText = copyFrom.ToolTipText;
    }

    private static MapInfoProCommand GetDiffNode(MapInfoProCommand cmd, MapInfoProCommand cmpTo)
    {
      // Name, MenuId and KeyGesture are always carried. Each text field is carried only if it
      // changed and is null otherwise. Example: ToolTipText changed from "A" to "B" gives a node
      // with ToolTipText "B" and the other four texts null. Icons and DisplayText are not carried.
      return new MapInfoProCommand()
      {
        Name = cmd.Name,
        MenuId = cmd.MenuId,
        KeyGesture = cmd.KeyGesture,
        MenuItemText = cmd.MenuItemText != cmpTo.MenuItemText ? cmd.MenuItemText : null,
        MenuItemToggleText = cmd.MenuItemToggleText != cmpTo.MenuItemToggleText ? cmd.MenuItemToggleText : null,
        ToolTipDescription = cmd.ToolTipDescription != cmpTo.ToolTipDescription ? cmd.ToolTipDescription : null,
        ToolTipDisabledText = cmd.ToolTipDisabledText != cmpTo.ToolTipDisabledText ? cmd.ToolTipDisabledText : null,
        ToolTipText = cmd.ToolTipText != cmpTo.ToolTipText ? cmd.ToolTipText : null
      };
    }

    /// <summary>
    /// Update the mnu file. A backup is made before the first change.
    /// </summary>
    private void OnUpdateCommand(object param)
    {
      // A list is null when its deserialization failed in InitDialog.
      if (MapInfoCommandsData == null || BackUpCommandsData == null)
      {
        return;
      }

      // GetDiffXml moves the edits into the in-memory backup. A failed update puts these copies
      // back, so the edits are reported again on the next Update.
      var bkCommandsBefore = BackUpCommandsData.Select(c =>
      {
        var copy = new MapInfoProCommand();
        DeepCopyMapInfoProCommand(copy, c);
        return copy;
      }).ToList();
      var uiMnu = GetDiffXml();
      if (uiMnu != null)
      {
        string mnuFilePath = Path.Combine(_currentProcessAppDataPath, MnuFile);
        string mnuBackupFilePath = Path.Combine(_currentProcessAppDataPath, MnuBackupFile);
        // Stays null until the file has been read, so the catch rewrites the file only when there
        // are original bytes to restore.
        byte[] mnuBeforeUpdate = null;
        try
        {
          if (File.Exists(mnuFilePath))
          {
            // An existing backup is never overwritten, so it keeps the earliest state across many
            // updates.
            if (!File.Exists(mnuBackupFilePath))
            {
              File.Copy(mnuFilePath, mnuBackupFilePath, true);
            }

            mnuBeforeUpdate = File.ReadAllBytes(mnuFilePath);
            XmlDocument mnuDoc = new XmlDocument();
            // Loading from the bytes already read keeps the exact content that the catch writes
            // back.
            mnuDoc.Load(new MemoryStream(mnuBeforeUpdate));
            XmlNode mnu = null;
            // The last top-level node named MapInfoPro is used. If there is none, mnu stays null
            // when passed to the merge.
            foreach (XmlNode child in mnuDoc.ChildNodes)
            {
              if (child.Name == "MapInfoPro")
              {
                mnu = child;
              }
            }

            XmlMerge.UpdateExistingElementsAndAttribsRecurse(uiMnu.ChildNodes, mnu);
            mnuDoc.Save(mnuFilePath);
            if (_mapInfoApplication != null)
            {
              _mapInfoApplication.ShowNotification(new NotificationObject()
                                                   {
                                                     Type = NotificationType.Normal,
                                                     Title = Properties.Resources.Notification_Title,
                                                     Message = Properties.Resources.KeyGestureEditorDialog_Msg_Update_Success,
                                                     TimeToShow = 4000,    // 4 seconds in milliseconds
                                                     NotificationLocation = UpdateButton.GetScreenCoordinate()
                                                   });
            }
          }
          else
          {
            // GetDiffXml did not move the baseline because the file was missing, so these edits
            // are found again on the next Update.
            System.Windows.MessageBox.Show(string.Format(Properties.Resources.KeyGestureEditorDialog_Error_MnuMissing, MnuFile, _currentProcessAppDataPath),
                                              "CommandEditor");
          }

          ListViewCommand.UnselectAll();
        }
        catch (Exception)
        {
          // Any failure during load, merge or save writes back the menu file as it was before this
          // update, undoing a partial write and keeping earlier updates.
          if (mnuBeforeUpdate != null)
          {
            File.WriteAllBytes(mnuFilePath, mnuBeforeUpdate);
          }

          // The snapshot was taken from this same list, so the counts match and index i is the
          // same command.
          for (var i = 0; i < bkCommandsBefore.Count; i++)
            DeepCopyMapInfoProCommand(BackUpCommandsData[i], bkCommandsBefore[i]);
          System.Windows.MessageBox.Show(Properties.Resources.KeyGestureEditor_Error_Access_Mnu, "CommandEditor");
        }
      }
    }
    #endregion

    #region Restore mnu...
    /// <summary>
    /// Overwrites the menu file with the backup. The in-memory baseline is not reset. Without a
    /// backup nothing happens, and any I/O error is swallowed without a message.
    /// </summary>
    private void OnRestoreCommand(object param)
    {
      try
      {
        string mnuPath = Path.Combine(_currentProcessAppDataPath, MnuFile);
        string backupPath = Path.Combine(_currentProcessAppDataPath, MnuBackupFile);
        if (File.Exists(backupPath))
        {
          File.Copy(backupPath, mnuPath, true);
          // Display a success message
          if (_mapInfoApplication != null)
          {
            _mapInfoApplication.ShowNotification(new NotificationObject()
            {
              Type = NotificationType.Normal,
              Title = "CommandEditor",
              Message = Properties.Resources.KeyGestureEditorDialog_Msg_Restore_Success,
              TimeToShow = 4000,    // 4 seconds in milliseconds
              NotificationLocation = RestoreButton.GetScreenCoordinate()
            });
          }
        }
      }
      catch
      {
      }
    }
    #endregion
    #region Show advanced options...
    private void OnShowAdvCommand(object param)
    {
      IsAdvancedSectionEnabled = !IsAdvancedSectionEnabled;
      // A width of 0 hides a column, and the same toggle shows the five advanced columns again.
      MenuItemTextGridViewColumn.Width = IsAdvancedSectionEnabled ? 200 : 0;
      MenuItemToggleTextGridViewColumn.Width = IsAdvancedSectionEnabled ? 200 : 0;
      ToolTipDescriptionGridViewColumn.Width = IsAdvancedSectionEnabled ? 300 : 0;
      ToolTipTextGridViewColumn.Width = IsAdvancedSectionEnabled ? 300 : 0;
      ToolTipDisabledTextGridViewColumn.Width = IsAdvancedSectionEnabled ? 300 : 0;
    }
    #endregion

    #region Methods for searching

    /// <summary>
    /// Event handler for the list view.
    /// </summary>
    private void ListViewCommand_OnLoaded(object sender, RoutedEventArgs e)
    {
      // The filter is attached only if ItemsSource is already set when the list loads.
      if (ListViewCommand.ItemsSource != null)
      {
        var itemsView = CollectionViewSource.GetDefaultView(ListViewCommand.ItemsSource);
        if (itemsView != null)
        {
          itemsView.Filter = UserFilter;
        }
      }
    }

    /// <summary>
    /// The filter function, returns true only if the string specified match the search string
    /// </summary>
    private bool UserFilter(object item)
    {
      try
      {
        // An empty search shows every item. Otherwise the match is a case-insensitive substring
        // search in Name, KeyGesture or MenuId. Example: "ctrl" matches KeyGesture "Ctrl+S".
        if (String.IsNullOrEmpty(SearchTextBox.Text))
        {
          return true;
        }
        // Cast it to our command object
        var command = item as MapInfoProCommand;
        if (command != null)
        {
          // Set a local to the filter for quick access
          // User searchable object properties
          var name = command.Name;
          var keyGesture = command.KeyGesture;
          // Invariant culture keeps the id text the same under any locale.
          var menuid = command.MenuId.ToString(System.Globalization.CultureInfo.InvariantCulture); // Full object name in mnu file

          // KeyGesture is checked for null, but Name is not. A null Name throws, the catch
          // swallows it, and the item is shown.
          return (name.IndexOf(SearchTextBox.Text, StringComparison.OrdinalIgnoreCase) >= 0
              || (keyGesture != null && keyGesture.IndexOf(SearchTextBox.Text, StringComparison.OrdinalIgnoreCase) >= 0)
              || menuid.IndexOf(SearchTextBox.Text, StringComparison.OrdinalIgnoreCase) >= 0);
        }
      }
      catch { }
      // Default, pass the node
      return true;
    }

    /// <summary>
    /// Search box content changed event handler. Refreshes the filtered view.
    /// </summary>
    private void SearchTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
    {
      // Do filterting
      if (ListViewCommand.ItemsSource != null)
      {
        // Refresh runs UserFilter again on every item with the new search text.
        CollectionViewSource.GetDefaultView(ListViewCommand.ItemsSource).Refresh();
      }
    }
    #endregion

    public event PropertyChangedEventHandler PropertyChanged;
    public ICommand RestoreCommand { get; private set; }
    public ICommand UpdateCommand { get; private set; }
    public ICommand ShowAdvancedCommand { get; private set; }

    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
      // The handler is copied to a local so a subscriber removed after the null check is not
      // called through a null field.
      var handler = PropertyChanged;
      if (handler != null)
      {
        handler(this, new PropertyChangedEventArgs(propertyName));
      }
    }

    #region Searching methods
    /// <summary>
    /// handles the button event to turn off text search.
    /// </summary>
    private void OnCloseSearch(object sender, RoutedEventArgs e)
    {
      // Clearing the text raises TextChanged, which refreshes the view and shows all items again.
      SearchTextBox.Text = null;
    }
    #endregion

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
      // Closing writes nothing. Unwritten edits stay in the static list until the next constructor
      // resets them.
      this.Close();
    }
  }
}
