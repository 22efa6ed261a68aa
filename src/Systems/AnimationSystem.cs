/*
 * Steps sprite-strip animations: on world frames divisible by an entity's Speed, while Repeat is
 * not negative, it moves CurrentFrame by Direction, wraps it into 0 to NoFrames - 1, and replaces
 * the render vertex with one whose texture rectangle selects column CurrentFrame + StartFrame.
 * Frame size is read from the vertex's texture rectangle the first time and cached on the
 * component. Each animated entity also needs a RenderComponent. RegisterEntity stores the entity
 * locally and registers the first passed component, or a default AnimationComponent.
 */
using System.Collections.Generic;
using AndResistanceWasFutile.Components;
using AndResistanceWasFutile.Managers;
using OpenTK;
using Render;

namespace AndResistanceWasFutile.Systems
{
    public class AnimationSystem : ISystem
    {
        private World _world;

        private List<Entity> _entities = new List<Entity>();

        public AnimationSystem(World world)
        {
            _world = world;
        }

        public void Update()
        {
            foreach (Entity e in ComponentManager.GetEntities<AnimationComponent>())
            {
                AnimationComponent c = e.GetComponent<AnimationComponent>();
                Vertex v = e.GetComponent<RenderComponent>().RenderInfo;
                // Speed 5 fires on frames 0, 5, 10 and so on. With Repeat 0, NoFrames 4 and
                // Direction 1, frames go 1, 2, 3, then Repeat drops to -1 and the animation stops
                // on the last frame.
                if ((_world.CurrentFrame%c.Speed == 0) && (c.Repeat >= 0))
                {
                    //advance frame
                    c.CurrentFrame += c.Direction;
                    //first time calculate the width of the frames.
                    if (c.FrameWidth == 0)
                    {
                        // The rectangle holds one corner in X,Y and the other in Z,W, so width is
                        // Z - X; e.g. 0 to 0.25 gives 0.25.
                        c.FrameWidth = v.TextureCoord.Z - v.TextureCoord.X;
                    }

                    if (c.FrameHeight == 0)
                    {
                        c.FrameHeight = v.TextureCoord.W - v.TextureCoord.Y;
                    }

                    //reset
                    if (c.CurrentFrame >= c.NoFrames)
                    {
                        // With NoFrames 4, frame 4 wraps to 0 going forward and frame -1 wraps to
                        // 3 going backward.
                        c.CurrentFrame = 0;
                    }
                    else if (c.CurrentFrame < 0)
                    {
                        c.CurrentFrame = c.NoFrames - 1;
                    }


                    // StartFrame defaults to 0, so for example CurrentFrame 1 gives strip column
                    // 1.
                    int frame = c.CurrentFrame + c.StartFrame;

                    // The rectangle always starts at V 0, so only the top row of the sheet is
                    // used; e.g. frame 2 with width 0.25 gives U 0.5 to 0.75 and V 0 to
                    // FrameHeight.
                    e.GetComponent<RenderComponent>().RenderInfo = new Vertex()
                    {
                        Position = v.Position,
                        Size = v.Size,
                        TextureCoord = new Vector4(frame*c.FrameWidth, 0, frame*c.FrameWidth + c.FrameWidth, c.FrameHeight)

                    };

                    //end an animation
                    if (c.CurrentFrame == c.NoFrames - 1)
                    {
                        // Repeat drops each time the last frame is shown, also when a backward
                        // wrap lands there.
                        c.Repeat -= 1;
                    }
                }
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

            // Only the first extra component is registered; any further ones passed are ignored.
            IComponent comp = c.Length > 0 ? c[0] : new AnimationComponent();
            ComponentManager.RegisterComponent(comp, e);
        }
    }
}
