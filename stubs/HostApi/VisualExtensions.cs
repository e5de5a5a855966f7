// Stands in for the host program's API: where an element stands on screen.
using System.Windows;
using System.Windows.Media;

namespace MapInfo.Types
{
  public static class VisualExtensions
  {
    /// <summary>The element's top-left corner in screen coordinates.</summary>
    public static Point GetScreenCoordinate(this Visual element)
    {
      return element.PointToScreen(new Point(0, 0));
    }
  }
}
