using System.Xml;

/// <summary>
/// Reads XML text into the XMLNode tree: each element's attributes under "@name", its text under
/// "_text", and its child elements under their tag name as an XMLNodeList. The returned root node
/// holds the document element the same way.
/// </summary>
public class XMLParser
{
	public XMLNode Parse(string content)
	{
		XmlDocument doc = new XmlDocument();
		doc.LoadXml(content);
		XMLNode root = new XMLNode();
		AddChild(root, doc.DocumentElement);
		return root;
	}

	void AddChild(XMLNode parent, XmlElement element)
	{
		XMLNode node = new XMLNode();
		node["_name"] = element.Name;
		foreach (XmlAttribute attribute in element.Attributes)
		{
			node["@" + attribute.Name] = attribute.Value;
		}

		string text = "";
		foreach (XmlNode child in element.ChildNodes)
		{
			if (child is XmlElement)
			{
				AddChild(node, (XmlElement)child);
			}
			else if (child is XmlText || child is XmlCDataSection || child is XmlSignificantWhitespace)
			{
				text += child.Value;
			}
		}
		node["_text"] = text;

		XMLNodeList siblings = parent[element.Name] as XMLNodeList;
		if (siblings == null)
		{
			siblings = new XMLNodeList();
			parent[element.Name] = siblings;
		}
		siblings.Push(node);
	}
}
