/*
 * Turns keyboard and mouse state into game actions on each Update. W, A and D set each registered
 * entity's KeyComponent, and right mouse changes the player's fire rate. Held left mouse fires at
 * a rate gated by the shared PassedFrames counter. A shot maps the cursor into world space, kills
 * any enemy whose 16 by 16 box holds the point, counts the kill once in the window title, and
 * spawns a blood entity through the Position, Physics, Render and Animation systems. Releasing a
 * button clears the MouseComponent.Left flags and resets the counter.
 */
using System;
using System.Collections.Generic;
using AndResistanceWasFutile.Components;
using AndResistanceWasFutile.Managers;
using OpenTK.Input;
using OpenTK;
using Render;

namespace AndResistanceWasFutile.Systems
{
    public class HidSystem : ISystem
    {
        /// <summary>
        /// Shared counter for the fire-rate gate, where -1 means no shot since the last release. In
        /// C#, -1 % FireRate is -1 for any FireRate above 1, so the first held frame only moves the
        /// counter to 0 and the next frame fires.
        /// </summary>
        public static int PassedFrames = -1;
        private List<Entity> _entities;
        private readonly World _world;
        private readonly MouseDevice _m;
        private readonly KeyboardDevice _k;
        private int _kills;
        /// <summary>
        /// Holds the enemies already counted. A dead enemy can still be hit, and this list keeps
        /// further hits from raising the kill count or spawning more blood.
        /// </summary>
        private readonly List<Entity> _killedEnemies = new List<Entity>();

        public HidSystem(World world)
        {
            _world = world;
            _m = world.Renderer.Mouse;
            _k = _world.Renderer.Keyboard;
            // The handler is attached here and never detached, so every button release, left or
            // right, runs MouseUp.
            _m.ButtonUp += MouseUp;
        }

        /// <summary>
        /// Clears Left on every enemy, on every entity tagged player and on the entity named
        /// player. It then resets PassedFrames to -1 so the next press restarts the fire-rate gate.
        /// </summary>
        private static void MouseUp(object sender, MouseButtonEventArgs e)
        {
            foreach (Entity enemy in TagManager.GetEntitiesByTag("enemies"))
            {
                enemy.GetComponent<MouseComponent>().Left = false;
            }
            foreach (Entity player in TagManager.GetEntitiesByTag("player"))
            {
                player.GetComponent<MouseComponent>().Left = false;
            }
            TagManager.GetEntityByName("player").GetComponent<MouseComponent>().Left = false;
            PassedFrames = -1;
        }

        public void Update()
        {
            // Space empties layer 8's sprite list. RenderSystem.UpdateLayerSprites rewrites only
            // layers that hold some RenderComponent, so this list stays empty only while no
            // RenderComponent uses layer 8.
            if (_k[Key.Space])
                _world.Map.Layers[8].Sprites = new List<Vertex>();

            foreach (Entity e in _entities)
            {
                // The key is reset first so that it clears when nothing is held. W, A and D are
                // then checked in that order and the last held one wins; for example, A and D
                // together give "d".
                e.GetComponent<KeyComponent>().Key = "";
                if (_k[Key.W])
                    e.GetComponent<KeyComponent>().Key = "w";
                if (_k[Key.A])
                    e.GetComponent<KeyComponent>().Key = "a";
                if (_k[Key.D])
                    e.GetComponent<KeyComponent>().Key = "d";
                // Sets the fire rate on the entity named player, and that rate gates shots for
                // every entity below.
                if (_m[MouseButton.Right]) TagManager.GetEntityByName("player").GetComponent<FulComponent>().FireRate = 5;
                if (_m[MouseButton.Left])
                {
                    e.GetComponent<MouseComponent>().Left = true;
                // Firing is skipped unless PassedFrames is a multiple of FireRate. With FireRate 5
                // and the counter at -1, shots land on held frames 2, 7, 12 and so on. The break
                // leaves the whole entity loop, so entities after this one get no key update on
                // that frame.
                if(PassedFrames%TagManager.GetEntityByName("player").GetComponent<FulComponent>().FireRate != 0) { PassedFrames++; break; }
                PassedFrames++;

                    _world.Engine.Play2D(System.IO.Path.Combine(System.Windows.Forms.Application.StartupPath, "sound", "pang2.wav"), false);

                    var cameraPosition = new Vector2((int)-e.GetComponent<PositionComponent>().X,(int)-e.GetComponent<PositionComponent>().Y);
                    // The cursor is shifted by 320 and 240, with Y flipped to grow upward. The
                    // camera offset plus 100 is then taken from X, and the camera Y scaled by the
                    // parallax entity's ParallaxFactorY is taken from Y. Example: cursor (400,
                    // 100) gives (80, 140); an entity at (50, 20) with factor 1 gives offset (-50,
                    // -20), so x = 30 and y = 160.
                    var x = _m.X - 320;
                    var y = ((_m.Y - 240) * -1);
                    
                    x -= (int)cameraPosition.X + 100;
                    y -= (int)(cameraPosition.Y * ComponentManager.GetComponent<ParallaxComponent>("parallax").ParallaxFactorY);

                    foreach (Entity o in TagManager.GetEntitiesByTag("enemies"))
                    {
                        var enpos = o.GetComponent<PositionComponent>();
                        // Every enemy's Left flag is cleared before the hit test, so only enemies
                        // hit by this shot end with it set.
                        o.GetComponent<MouseComponent>().Left = false;
                        

                            // The comparisons are strict, so a point exactly on the box edge
                            // misses.
                            if (x > enpos.X && x < enpos.X + 16 && y > enpos.Y && y < enpos.Y + 16)
                        {
       
                            o.GetComponent<FulComponent>().Dead = true;
                            // DX 1 starts the body sliding. PhysicsSystem halves DX, and
                            // PositionSystem removes a dead enemy once it has nearly stopped.
                            o.GetComponent<VelocityComponent>().DX = 1;
                            o.GetComponent<MouseComponent>().Left = true;

                            if (!_killedEnemies.Contains(o))
                            {
                                _killedEnemies.Add(o);
                                _world.Renderer.Title = "And resistance was futile. Kills:" + ++_kills
                                    + " Health: " + TagManager.GetEntityByName("player").GetComponent<FulComponent>().Health;
                                // The blood effect depends on the enemy's animation at the kill,
                                // and the branches below apply only when StartFrame is below 3.
                                // CurrentFrame under 2 plays 5 frames from 5, CurrentFrame 2 or 4
                                // and above plays 5 frames from 0, and CurrentFrame exactly 3
                                // plays 8 frames from 10. StartFrame 3 matches no branch and
                                // spawns nothing.
                                if (o.GetComponent<AnimationComponent>().StartFrame < 3 && o.GetComponent<AnimationComponent>().CurrentFrame < 2)
                                {
                                    Entity c = new Entity();
                                    TagManager.RegisterEntityTag("blood", c);
                                    SystemManager.GetSystem<PositionSystem>().RegisterEntity(c);
                                    SystemManager.GetSystem<PhysicsSystem>().RegisterEntity(c);
                                    SystemManager.GetSystem<RenderSystem>()
                                        .RegisterEntity(c, new RenderComponent
                                        {
                                            LayerId = 4,
                                            RenderInfo = _world.Map.Layers[4].Sprites[0]
                                        });
                                    // PositionSystem.RegisterEntity adds only a VelocityComponent,
                                    // and the PositionComponent comes from
                                    // RenderSystem.RegisterEntity, so X and Y can be set only
                                    // after that call. Y uses the clicked y minus 10, and DX
                                    // copies the enemy's DX, which was set to 1 above.
                                    c.GetComponent<PositionComponent>().X = enpos.X - 28;
                                    c.GetComponent<PositionComponent>().Y = y - 10;
                                    c.GetComponent<VelocityComponent>().DX = o.GetComponent<VelocityComponent>().DX;
                                    SystemManager.GetSystem<AnimationSystem>()
                                        .RegisterEntity(c, new AnimationComponent
                                        {
                                            NoFrames = 5,
                                            Speed = 4,
                                            StartFrame = 5,
                                            Repeat = 0
                                        });
                                }

                                if (o.GetComponent<AnimationComponent>().StartFrame < 3 &&
                                    o.GetComponent<AnimationComponent>().CurrentFrame >= 2 &&
                                    o.GetComponent<AnimationComponent>().CurrentFrame != 3)
                                {
                                    Entity c = new Entity();
                                    TagManager.RegisterEntityTag("blood", c);
                                    SystemManager.GetSystem<PositionSystem>().RegisterEntity(c);
                                    SystemManager.GetSystem<PhysicsSystem>().RegisterEntity(c);
                                    SystemManager.GetSystem<RenderSystem>()
                                        .RegisterEntity(c, new RenderComponent
                                        {
                                            LayerId = 4,
                                            RenderInfo = _world.Map.Layers[4].Sprites[0]
                                        });
                                    c.GetComponent<PositionComponent>().X = enpos.X - 28;
                                    c.GetComponent<PositionComponent>().Y = y - 10;
                                    c.GetComponent<VelocityComponent>().DX = o.GetComponent<VelocityComponent>().DX;
                                    SystemManager.GetSystem<AnimationSystem>()
                                        .RegisterEntity(c, new AnimationComponent
                                        {
                                            NoFrames = 5,
                                            Speed = 4,
                                            StartFrame = 0,
                                            Repeat = 0
                                        });
                                }

                                if (o.GetComponent<AnimationComponent>().StartFrame < 3 &&
                                    o.GetComponent<AnimationComponent>().CurrentFrame == 3)
                                {
                                    Entity c = new Entity();
                                    TagManager.RegisterEntityTag("blood", c);
                                    SystemManager.GetSystem<PositionSystem>().RegisterEntity(c);
                                    SystemManager.GetSystem<PhysicsSystem>().RegisterEntity(c);
                                    SystemManager.GetSystem<RenderSystem>()
                                        .RegisterEntity(c, new RenderComponent
                                        {
                                            LayerId = 4,
                                            RenderInfo = _world.Map.Layers[4].Sprites[0]
                                        });
                                    c.GetComponent<PositionComponent>().X = enpos.X - 28;
                                    c.GetComponent<PositionComponent>().Y = y -10;
                                    c.GetComponent<VelocityComponent>().DX = o.GetComponent<VelocityComponent>().DX;
                                    SystemManager.GetSystem<AnimationSystem>()
                                        .RegisterEntity(c, new AnimationComponent
                                        {
                                            NoFrames = 8,
                                            Speed = 4,
                                            StartFrame = 10,
                                            Repeat = 0
                                        });
                                }

                                // Enemies with StartFrame above 3 get blood only when the world
                                // frame is a multiple of 5, placed at the enemy's own position
                                // with no velocity copied. Because this runs inside the first-kill
                                // check, a kill on any other frame spawns none.
                                if (o.GetComponent<AnimationComponent>().StartFrame > 3)
                                {
                                    if (_world.CurrentFrame % 5 == 0)
                                    {
                                        Entity c = new Entity();
                                        TagManager.RegisterEntityTag("blood", c);
                                        SystemManager.GetSystem<PositionSystem>().RegisterEntity(c);
                                        SystemManager.GetSystem<PhysicsSystem>().RegisterEntity(c);
                                        SystemManager.GetSystem<RenderSystem>()
                                            .RegisterEntity(c, new RenderComponent
                                            {
                                                LayerId = 4,
                                                RenderInfo = _world.Map.Layers[4].Sprites[0]
                                            });
                                        c.GetComponent<PositionComponent>().X = enpos.X - 20;
                                        c.GetComponent<PositionComponent>().Y = enpos.Y;
                                        SystemManager.GetSystem<AnimationSystem>()
                                            .RegisterEntity(c, new AnimationComponent
                                            {
                                                NoFrames = 4,
                                                Speed = 4,
                                                StartFrame = 11,
                                                Repeat = 0
                                            });
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Attaches the given components and a new VelocityComponent, which an entity that already
        /// has a velocity does not take.
        /// </summary>
        public void RegisterEntity(Entity e, params IComponent[] c)
        {
            if (_entities == null)
                _entities = new List<Entity> { e };
            else if (!_entities.Contains(e))
                _entities.Add(e);

            foreach (IComponent comp in c)
                ComponentManager.RegisterComponent(comp, e);
            ComponentManager.RegisterComponent(new VelocityComponent(), e);
        }
    }
}
