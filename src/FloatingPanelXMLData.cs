/*
 * One saved panel entry: id, anchor side, integer position and open state are written as XML
 * attributes. PanelData has no attribute mark, so it is written as a child element holding the
 * panel's own save string.
 */
using System.Xml.Serialization;

public class FloatingPanelXMLData
{
	[XmlAttribute("PanelId")]
	public string PanelId;

	[XmlAttribute("PanelAnchor")]
	public UIAnchor.Side PanelAnchor;

	[XmlAttribute("PanelPosX")]
	public int PanelPosX;

	[XmlAttribute("PanelPosY")]
	public int PanelPosY;

	[XmlAttribute("PanelOpen")]
	public bool PanelOpen;

	public string PanelData;
}
