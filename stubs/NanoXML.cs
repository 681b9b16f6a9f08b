// Stand-in for NanoXML, the small XML reader PurchaseManager uses on the purchase server's answer.
// Parses with System.Xml.
using System;
using System.Globalization;
using System.Xml;

public class NanoXMLDocument
{
	// The root element, or null when the text doesn't parse.
	public NanoXMLNode RootNode { get; private set; }

	public NanoXMLDocument(string xmlString)
	{
		try
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xmlString);
			RootNode = new NanoXMLNode(doc.DocumentElement);
		}
		catch (Exception e) when (e is XmlException || e is ArgumentException)
		{
			RootNode = null;
		}
	}
}

public class NanoXMLNode
{
	private XmlElement _element;

	public NanoXMLNode(XmlElement element)
	{
		_element = element;
	}

	// 0 when the attribute is missing or not a whole number.
	public int GetAttributeInt(string name)
	{
		int value;
		return int.TryParse(_element.GetAttribute(name).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : 0;
	}

	// "" when the attribute is missing.
	public string GetAttributeText(string name)
	{
		return _element.GetAttribute(name);
	}
}
