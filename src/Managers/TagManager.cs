/*
 * Maps unique names to entities and tags to entity lists in static dictionaries, and queues
 * entities for later removal. SafeRemoveEntity only records the entity; Flush then strips each
 * queued entity from the name and tag maps and starts a new queue, so removal can be requested
 * while tag lists are being iterated. Removal here only touches these two maps.
 */
using System.Collections.Generic;

namespace AndResistanceWasFutile.Managers
{
    public static class TagManager
    {
        private static readonly Dictionary<string, Entity> NameEntityMapping = new Dictionary<string, Entity>();

        private static readonly Dictionary<string, List<Entity>> TagEntityListMapping
            = new Dictionary<string, List<Entity>>();

        public static List<Entity> RemoveTheese = new List<Entity>();

        public static void RegisterEntityName(string name, Entity e)
        {
            // The first entity registered under a name keeps it; later ones are ignored without
            // error.
            if (!NameEntityMapping.ContainsKey(name))
            {
                NameEntityMapping.Add(name, e);
            }
        }

        public static void RegisterEntityTag(string tag, Entity e)
        {
            if (!TagEntityListMapping.ContainsKey(tag))
            {
                TagEntityListMapping.Add(tag, new List<Entity>());
            }

            if (!TagEntityListMapping[tag].Contains(e))
            {
                TagEntityListMapping[tag].Add(e);
            }
        }

        public static Entity GetEntityByName(string name)
        {
            return NameEntityMapping[name];
        }

        /// <summary>
        /// An unknown tag gives a fresh empty list instead of throwing; a known tag gives the live
        /// list.
        /// </summary>
        public static List<Entity> GetEntitiesByTag(string tag)
        {
            if (!TagEntityListMapping.ContainsKey(tag))
            {
                return new List<Entity>();
            }

            return TagEntityListMapping[tag];
        }

        public static void RemoveEntity(Entity e)
        {
            // Unnamed entities skip the name map; every tag list is scanned because there is no
            // entity-to-tag index.
            if (e.Name != null)
            {
                NameEntityMapping.Remove(e.Name);
            }


            foreach (List<Entity> q in TagEntityListMapping.Values)
            {
                q.Remove(e);
            }
        }

        public static void SafeRemoveEntity(Entity e)
        {
            RemoveTheese.Add(e);
        }

        /// <summary>
        /// tagName is not used; this behaves the same as the one-argument overload.
        /// </summary>
        public static void SafeRemoveEntity(Entity e, string tagName)
        {
            RemoveTheese.Add(e);
        }

        public static void Flush()
        {
            foreach (Entity theese in RemoveTheese)
            {
                RemoveEntity(theese);
            }

            // A new list is assigned after the loop because removing from RemoveTheese inside its
            // own foreach would throw.
            RemoveTheese = new List<Entity>();
        }
    }
}
