/*
 * Each frame, copies every PositionComponent into its entity's render vertex. It then rebuilds the
 * sprite list of each map layer that holds at least one RenderComponent from those vertices.
 */
using System.Collections.Generic;
using System.Linq;
using AndResistanceWasFutile.Components;
using AndResistanceWasFutile.Managers;
using OpenTK;
using Render;

namespace AndResistanceWasFutile.Systems
{
    public class RenderSystem : ISystem
    {
        private readonly World _world;
        private List<Entity> _entities;

        public RenderSystem(World world)
        {
            _world = world;
        }

        public void Update()
        {
            foreach (var entity in ComponentManager.GetEntities<RenderComponent>())
            {
                Vertex vertex = ComponentManager.GetComponent<RenderComponent>(entity).RenderInfo;
                PositionComponent pos = ComponentManager.GetComponent<PositionComponent>(entity);

                // The new Vertex carries over only Size and TextureCoord; any other field is left
                // at its default.
                ComponentManager.GetComponent<RenderComponent>(entity).RenderInfo = new Vertex
                {
                    Size = vertex.Size,
                    TextureCoord = vertex.TextureCoord,
                    Position = new Vector2(pos.X, pos.Y),
                };
            }

            UpdateLayerSprites();
        }

        public void UpdateLayerSprites()
        {
            var components = ComponentManager.GetComponents<RenderComponent>();
            foreach (var id in components.GroupBy(p => p.LayerId).Select(p => p.Key))
            {
                // Layers with no RenderComponent are not touched and keep whatever sprite list
                // they had.
                _world.Map.Layers[id].Sprites = components.Where(p => p.LayerId == id).Select(p => p.RenderInfo).ToList();
            }
        }

        public void RegisterEntity(Entity e, params IComponent[] c)
        {
            if (_entities == null)
                _entities = new List<Entity> { e };
            else if (!_entities.Contains(e))
                _entities.Add(e);

            // Only c[0] is registered, and it must be a RenderComponent. The new PositionComponent
            // starts at that component's RenderInfo.Position, so callers set the real position
            // afterwards.
            ComponentManager.RegisterComponent(c[0], e);
            ComponentManager.RegisterComponent(new PositionComponent
            {
                X = e.GetComponent<RenderComponent>().RenderInfo.Position.X,
                Y = e.GetComponent<RenderComponent>().RenderInfo.Position.Y
            }, e);
        }
    }
}
