/*
 * Keeps a global static component registry in three indexes: entity to type to component, type to
 * entities holding it, and type to every instance. RegisterComponent fills all three and skips
 * duplicates, so an entity keeps the first component of a type registered through it. Lookups
 * throw KeyNotFoundException when the entity or type was never registered. SetComponent overwrites
 * the per-entity entry before registering, which is how a component is replaced.
 */
using System.Collections.Generic;
using System.Linq;
using AndResistanceWasFutile.Components;

namespace AndResistanceWasFutile.Managers
{
    public static class ComponentManager
    {
        private static readonly Dictionary<Entity, Dictionary<System.Type, IComponent>> ComponentsOnEntity =
            new Dictionary<Entity, Dictionary<System.Type, IComponent>>();

        private static readonly Dictionary<System.Type, List<Entity>> EntitiesWithComponent
            = new Dictionary<System.Type, List<Entity>>();

        private static readonly Dictionary<System.Type, List<IComponent>> ComponentsWithType = new Dictionary<System.Type, List<IComponent>>();

        public static void RegisterComponent(IComponent c, Entity e)
        {
            // A new entity gets a fresh type map; otherwise an existing component of the same type
            // wins and c is not stored in this index.
            if (!ComponentsOnEntity.ContainsKey(e))
            {
                ComponentsOnEntity.Add(e, new Dictionary<System.Type, IComponent> {{c.GetType(), c}});
            }
            else if (!ComponentsOnEntity[e].ContainsKey(c.GetType()))
            {
                ComponentsOnEntity[e].Add(c.GetType(), c);
            }

            // Contains checks keep each entity listed once per type, so registering the same pair
            // twice leaves one entry.
            if (!EntitiesWithComponent.ContainsKey(c.GetType()))
            {
                EntitiesWithComponent.Add(c.GetType(), new List<Entity> {e});
            }
            else if (!EntitiesWithComponent[c.GetType()].Contains(e))
            {
                EntitiesWithComponent[c.GetType()].Add(e);
            }

            if (!ComponentsWithType.ContainsKey(c.GetType()))
            {
                ComponentsWithType.Add(c.GetType(), new List<IComponent> {c});
            }
            else if (!ComponentsWithType[c.GetType()].Contains(c))
            {
                ComponentsWithType[c.GetType()].Add(c);
            }
        }

        /// <summary>
        /// Returns the live list, so a foreach over it throws if that type's list gains or loses
        /// entities meanwhile; throws if no entity ever registered T.
        /// </summary>
        public static List<Entity> GetEntities<T>() where T : IComponent
        {
            return EntitiesWithComponent[typeof (T)];
        }

        /// <summary>
        /// Keys on the exact runtime type, so a derived component is not found under its base type.
        /// </summary>
        public static T GetComponent<T>(Entity e) where T : IComponent
        {
            return (T) ComponentsOnEntity[e][typeof (T)];
        }

        /// <summary>
        /// The name is resolved through TagManager first, so an unknown name throws there.
        /// </summary>
        public static T GetComponent<T>(string entityName) where T : IComponent
        {
            return (T) ComponentsOnEntity[TagManager.GetEntityByName(entityName)][typeof (T)];
        }

        /// <summary>
        /// Returns a new list, so callers can change the entity's components while walking it.
        /// </summary>
        public static List<IComponent> GetComponentsOnEntity(Entity e)
        {
            return ComponentsOnEntity[e].Values.ToList();
        }

        /// <summary>
        /// The lookup runs at call time and throws if no component of T was registered; the cast
        /// over the live list is lazy.
        /// </summary>
        public static IEnumerable<T> GetComponents<T>() where T : IComponent
        {
            return ComponentsWithType[typeof (T)].Cast<T>();
        }

        /// <summary>
        /// Replaces the entry on the entity and lists the entity and the component in the other two
        /// indexes, so systems that walk them see a component the entity did not have before.
        /// </summary>
        public static void SetComponent(Entity e, IComponent c)
        {
            // The indexer overwrites the entry, whereas RegisterComponent alone would keep the old
            // one; throws if the entity was never registered.
            ComponentsOnEntity[e][c.GetType()] = c;
            RegisterComponent(c, e);
        }

        public static void RemoveComponent<T>(Entity e) where T : IComponent
        {
            // Only the first two indexes are updated; the instance stays in ComponentsWithType, so
            // GetComponents<T> still yields it.
            ComponentsOnEntity[e].Remove(typeof (T));
            EntitiesWithComponent[typeof (T)].Remove(e);
        }
    }
}
