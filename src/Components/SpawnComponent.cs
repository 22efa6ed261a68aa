/*
 * Holds a blueprint entity and a copy count; marked serializable.
 */
using System;

namespace AndResistanceWasFutile.Components
{
    [Serializable]
    public class SpawnComponent : IComponent
    {
        public Entity Blueprint;
        public int Copies;
    }
}
