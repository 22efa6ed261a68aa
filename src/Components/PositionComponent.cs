/*
 * Float position and integer size; CameraSystem reads X and Y from it.
 */
namespace AndResistanceWasFutile.Components
{
    public class PositionComponent : IComponent
    {
        public int Height;

        public int Width;

        public float X;

        public float Y;
    }
}
