/*
 * Tests XmlMerge.UpdateExistingElementsAndAttribsRecurse against a two-command menu document.
 * Merge wraps command fragments in a serializer-shaped root and merges them into a fresh copy of
 * the menu. The tests check that changed fields land only in the command whose Name and MenuId
 * both match. They also check that untouched fields and commands keep their text, and that
 * unmatched commands or elements add nothing.
 */
using System.Xml;
using MapInfo.MiPro.Samples.CommandEditor;
using Xunit;

namespace CommandEditor.Tests
{
  public class XmlMergeTests
  {
    private const string Menu =
      "<?xml version=\"1.0\" encoding=\"utf-8\"?><MapInfoPro><ArrayOfMapInfoProCommand>" +
      "<MapInfoProCommand Name=\"FileOpenTable\" MenuId=\"101\"><KeyGesture>Ctrl+O</KeyGesture>" +
      "<MenuItemText>Open Table</MenuItemText><ToolTipText>Open Table</ToolTipText></MapInfoProCommand>" +
      "<MapInfoProCommand Name=\"FileSaveTable\" MenuId=\"103\"><KeyGesture>Ctrl+S</KeyGesture>" +
      "<MenuItemText>Save Table</MenuItemText><ToolTipText>Save Table</ToolTipText></MapInfoProCommand>" +
      "</ArrayOfMapInfoProCommand></MapInfoPro>";

    // The diff in the shape in which XmlSerializer writes a List<MapInfoProCommand>, as Update hands it on.
    private static XmlNode Merge(string commands)
    {
      var diff = new XmlDocument();
      diff.LoadXml("<?xml version=\"1.0\"?><ArrayOfMapInfoProCommand xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" " +
                   "xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" + commands + "</ArrayOfMapInfoProCommand>");
      var menu = new XmlDocument();
      menu.LoadXml(Menu);
      // Merging from diff.ChildNodes skips the declaration node, which is not an element. The diff
      // root then matches the menu's attribute-less ArrayOfMapInfoProCommand, because its only
      // attributes are xmlns declarations, which HoldsAttributes ignores.
      XmlMerge.UpdateExistingElementsAndAttribsRecurse(diff.ChildNodes, menu.DocumentElement);
      return menu.DocumentElement;
    }

    [Fact]
    public void UpdateWritesTheChangedFieldsIntoTheCommandOfTheSameNameAndId()
    {
      var mnu = Merge("<MapInfoProCommand Name=\"FileSaveTable\" MenuId=\"103\"><KeyGesture>Ctrl+Shift+S</KeyGesture>" +
                      "<MenuItemText>Save Table As</MenuItemText><SmallIcon>save.png</SmallIcon></MapInfoProCommand>");

      var save = mnu.SelectSingleNode("//MapInfoProCommand[@Name='FileSaveTable']");
      Assert.Equal("Ctrl+Shift+S", save["KeyGesture"].InnerText);
      Assert.Equal("Save Table As", save["MenuItemText"].InnerText);
      Assert.Equal("Save Table", save["ToolTipText"].InnerText);
      // SmallIcon has no counterpart in the menu's command, so it is passed over rather than
      // added.
      Assert.Null(save["SmallIcon"]);
      var open = mnu.SelectSingleNode("//MapInfoProCommand[@Name='FileOpenTable']");
      Assert.Equal("Ctrl+O", open["KeyGesture"].InnerText);
      Assert.Equal("Open Table", open["MenuItemText"].InnerText);
    }

    [Fact]
    public void AClearedGestureEmptiesItsElementAndACommandIsFoundByItsIdAsWellAsItsName()
    {
      // The empty KeyGesture has no child elements, so its empty text overwrites Ctrl+O; MenuId
      // 999 differs from the menu's 103, so the second command matches nothing.
      var mnu = Merge("<MapInfoProCommand Name=\"FileOpenTable\" MenuId=\"101\"><KeyGesture /></MapInfoProCommand>" +
                      "<MapInfoProCommand Name=\"FileSaveTable\" MenuId=\"999\"><KeyGesture>F12</KeyGesture></MapInfoProCommand>");

      Assert.Equal("", mnu.SelectSingleNode("//MapInfoProCommand[@Name='FileOpenTable']/KeyGesture").InnerText);
      Assert.Equal("Ctrl+S", mnu.SelectSingleNode("//MapInfoProCommand[@Name='FileSaveTable']/KeyGesture").InnerText);
      // Still two commands: the unmatched diff command was not appended.
      Assert.Equal(2, mnu.SelectNodes("//MapInfoProCommand").Count);
    }
  }
}
