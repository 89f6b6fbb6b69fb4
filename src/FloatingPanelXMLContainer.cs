/*
 * Persists the saved panel layout as XML in the character's persistent data folder, in a file
 * named "WindowData.xml". Write overwrites the whole file with this list. Read returns an empty
 * container when the file does not exist. Any serializer or file exceptions reach the caller.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

[XmlRoot("FloatingPanelCollection")]
public class FloatingPanelXMLContainer
{
	[XmlArray("FloatingPanels")]
	[XmlArrayItem("FloatingPanelXMLData")]
	public List<FloatingPanelXMLData> FloatingPanels = new List<FloatingPanelXMLData>();

	public void Write()
	{
		string path = Path.Combine(GameObjectSingleton<ApplicationController>.Instance.GetCharacterPersistentDataPath(true), "WindowData.xml");
		XmlSerializer xmlSerializer = new XmlSerializer(typeof(FloatingPanelXMLContainer));
		// FileMode.Create replaces any existing file, so each save keeps only the entries in this
		// container.
		FileStream fileStream = new FileStream(path, FileMode.Create);
		xmlSerializer.Serialize(fileStream, this);
		fileStream.Close();
	}

	public static FloatingPanelXMLContainer Read()
	{
		string path = Path.Combine(GameObjectSingleton<ApplicationController>.Instance.GetCharacterPersistentDataPath(true), "WindowData.xml");
		if (File.Exists(path))
		{
			XmlSerializer xmlSerializer = new XmlSerializer(typeof(FloatingPanelXMLContainer));
			FileStream fileStream = new FileStream(path, FileMode.Open);
			FloatingPanelXMLContainer result = xmlSerializer.Deserialize(fileStream) as FloatingPanelXMLContainer;
			fileStream.Close();
			return result;
		}
		return new FloatingPanelXMLContainer();
	}
}
