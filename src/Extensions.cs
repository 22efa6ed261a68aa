/*
 * Deep-copies an object by writing it with BinaryFormatter into a memory stream and reading it
 * back, so its type must be serializable.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace AndResistanceWasFutile
{
    public static class Extensions
    {
        public static T DeepClone<T>(this T obj)
        {
            using (var ms = new MemoryStream())
            {
                var formatter = new BinaryFormatter();
                formatter.Serialize(ms, obj);
                ms.Position = 0;

                return (T)formatter.Deserialize(ms);
            }
        }
    }
}
