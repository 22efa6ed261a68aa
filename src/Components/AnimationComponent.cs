/*
 * Per-entity sprite-strip animation state that AnimationSystem advances each time the world frame
 * count is a multiple of Speed.
 */
using System;

namespace AndResistanceWasFutile.Components
{
    [Serializable]
    public class AnimationComponent : IComponent
    {
        public int NoFrames = 4;
        public int CurrentFrame;
        public float Speed = 5;
        public float FrameWidth;
        public float FrameHeight;

        public int StartFrame;

        public int Direction = 1;

        public int Repeat;
    }
}
