// The map's seed object list (permanent objects), read with XmlSerializer from "MapData/<Map>PermanentObjects".
using System.Xml.Serialization;

namespace ShardsXML.SeedObject
{
    public class WorldTemplateObjects
    {
        [XmlElement("StaticObject", typeof(WorldTemplateObjectsStaticObject))]
        public object[] Items;
    }

    public class WorldTemplateObjectsStaticObject
    {
        [XmlAttribute]
        public string ObjectCreationParams;
    }
}
