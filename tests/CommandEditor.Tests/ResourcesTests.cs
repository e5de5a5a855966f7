/*
 * Checks that every public string property of Resources yields a value, and fixes one button
 * caption.
 */
using System.Linq;
using MapInfo.MiPro.Samples.CommandEditor.Properties;
using Xunit;

namespace CommandEditor.Tests
{
  public class ResourcesTests
  {
    [Fact]
    public void EveryTextThatTheDialogReadsIsEmbedded()
    {
      // Each property is read with no instance, and the names of any that yield null are
      // collected.
      var missing = typeof(Resources).GetProperties()
                                     .Where(p => p.PropertyType == typeof(string) && p.GetValue(null) == null)
                                     .Select(p => p.Name);
      Assert.Empty(missing);
      Assert.Equal("Show less...", Resources.ShowAdvButton_Content_Advanced);
    }
  }
}
