/*
 * Holds one system instance per concrete type in a static map; GetSystem throws for an
 * unregistered type.
 */
using System.Collections.Generic;
using AndResistanceWasFutile.Systems;

namespace AndResistanceWasFutile.Managers
{
    public static class SystemManager
    {
        private static readonly Dictionary<System.Type, ISystem> Systems = new Dictionary<System.Type, ISystem>();

        public static void RegisterSystem(ISystem s) //only one instance of each system
        {
            if (!Systems.ContainsKey(s.GetType()))
            {
                Systems.Add(s.GetType(), s);
            }

            // Runs even after the Add above, so a later registration of the same type replaces the
            // earlier instance.
            Systems[s.GetType()] = s;
        }

        public static T GetSystem<T>() where T : ISystem
        {
            return (T) Systems[typeof (T)];
        }
    }
}
