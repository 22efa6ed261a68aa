/*
 * Holds a map's layers and loads or saves them as XML through XmlSerializer; Load reads files
 * written by Save, and the Serializable attribute also lets DeepClone copy a Map.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using AndResistanceWasFutile.Graphics;

namespace AndResistanceWasFutile
{
    [Serializable]
    public class Map
    {
        public Layer[] Layers;
        
        public static Map Load(string path)
        {
            using (var stream = File.OpenRead(path))
            {
                var serializer = new XmlSerializer(typeof(Map));
                return (Map)serializer.Deserialize(stream);
            }
        }

        public void Save(string path)
        {
            using (var stream = File.Create(path))
            {
                var serializer = new XmlSerializer(typeof(Map));
                serializer.Serialize(stream, this);
            }
        }
    }
}
