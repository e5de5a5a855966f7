using System.Linq;
using System.Xml;

namespace MapInfo.MiPro.Samples.CommandEditor
{
  /// <summary>
  /// Merges changed elements into the elements of a document that already holds them.
  /// </summary>
  public static class XmlMerge
  {
    /// <summary>
    /// For each element among the nodes, finds the target's child element of the same name whose
    /// attributes hold the element's attribute values, namespace declarations aside. An element
    /// with child elements is merged into that child recursively; any other gives it its text. An
    /// element with no such child is passed over, so the target gains no elements.
    /// </summary>
    public static void UpdateExistingElementsAndAttribsRecurse(XmlNodeList nodes, XmlNode target)
    {
      foreach (var element in nodes.OfType<XmlElement>())
      {
        var existing = target.ChildNodes.OfType<XmlElement>()
                             .FirstOrDefault(child => child.Name == element.Name && HoldsAttributes(child, element));
        if (existing == null)
        {
          continue;
        }

        if (element.ChildNodes.OfType<XmlElement>().Any())
        {
          UpdateExistingElementsAndAttribsRecurse(element.ChildNodes, existing);
        }
        else
        {
          existing.InnerText = element.InnerText;
        }
      }
    }

    private static bool HoldsAttributes(XmlElement existing, XmlElement element)
    {
      return element.Attributes.Cast<XmlAttribute>()
                    .Where(attribute => attribute.Prefix != "xmlns" && attribute.Name != "xmlns")
                    .All(attribute => existing.HasAttribute(attribute.Name) && existing.GetAttribute(attribute.Name) == attribute.Value);
    }
  }
}
