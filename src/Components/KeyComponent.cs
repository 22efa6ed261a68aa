/*
 * Holds one key string and is marked serializable for copying.
 */
using System;

namespace AndResistanceWasFutile.Components
{
    [Serializable]
    public class KeyComponent : IComponent
    {
        public string Key;
    }
}
