/*
 * Holds health, fire rate and a dead flag, starting at 1000 health.
 */
using System;

namespace AndResistanceWasFutile.Components
{
    [Serializable]
    public class FulComponent : IComponent
    {
        public int Health = 1000;

        public int FireRate = 50;

        public bool Dead;
    }
}
