// Stands in for the host program's API: one of the host's commands, as commands.xml and the menu
// file hold it. Name and MenuId are attributes, the rest elements.
using System.Xml.Serialization;

namespace MapInfo.Commands
{
  public class MapInfoProCommand
  {
    [XmlAttribute]
    public string Name { get; set; }
    [XmlAttribute]
    public int MenuId { get; set; }
    public string DisplayText { get; set; }
    public string KeyGesture { get; set; }
    public string LargeIcon { get; set; }
    public string SmallIcon { get; set; }
    public string MenuItemText { get; set; }
    public string MenuItemToggleText { get; set; }
    public string ToolTipDescription { get; set; }
    public string ToolTipText { get; set; }
    public string ToolTipDisabledText { get; set; }
  }
}
