/*
 * Per-layer scroll factors that CameraSystem multiplies with the camera position.
 */
namespace AndResistanceWasFutile.Components
{
    public class ParallaxComponent : IComponent
    {
        public int LayerId;

        public float ParallaxFactorX = 1;

        public float ParallaxFactorY = 1;
    }
}
