/*
 * Holds one left-button flag and is marked serializable for copying.
 */
using System;

namespace AndResistanceWasFutile.Components
{
    [Serializable]
    public class MouseComponent : IComponent
    {
        public bool Left;
    }
}
