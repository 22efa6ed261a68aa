/*
 * Scrolls every parallax layer with a camera: the first registered entity is the camera, and for
 * each ParallaxComponent the negated camera position times the layer factors, truncated to whole
 * units, is sent to the renderer as that layer's offset uniform. RegisterEntity must run before
 * Update, since _entities starts null and First throws on an empty list.
 */
using System.Collections.Generic;
using System.Linq;
using AndResistanceWasFutile.Components;
using AndResistanceWasFutile.Managers;
using OpenTK;

namespace AndResistanceWasFutile.Systems
{
    public class CameraSystem : ISystem
    {
        private List<Entity> _entities;
        private World _world;

        public CameraSystem(World world)
        {
            _world = world;
        }

        public void Update()
        {
            Entity camera = _entities.First();
            foreach (ParallaxComponent l in ComponentManager.GetComponents<ParallaxComponent>())
            {
                // The X offset adds a fixed 100; e.g. camera X 250 with factor 0.5 gives -125 +
                // 100 = -25.
                _world.Renderer.UpdateUniform(1, "offset",
                    new Vector2((int) (-camera.GetComponent<PositionComponent>().X*l.ParallaxFactorX) + 100,
                        (int) (-camera.GetComponent<PositionComponent>().Y*l.ParallaxFactorY)), l.LayerId);
            }
        }


        public void RegisterEntity(Entity e, params IComponent[] c)
        {
            if (_entities == null)
            {
                _entities = new List<Entity> {e};
            }
            else if (!_entities.Contains(e))
            {
                _entities.Add(e);
            }

            foreach (IComponent comp in c)
            {
                ComponentManager.RegisterComponent(comp, e);
            }
        }
    }
}
