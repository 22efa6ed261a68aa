/*
 * Builds the game world: loads the map from escape.xml, opens a Renderer window, uploads each
 * layer's texture and sprites, registers the systems and entities, then starts the renderer's
 * loop. Each UpdateFrame event runs the systems in a fixed order through SystemManager, advances
 * CurrentFrame and re-uploads the sprites of layers 2, 3, 4, 5 and 8. Entities are wired by
 * attaching components through ComponentManager, by handing them to systems along with extra
 * components, and by naming or tagging them in TagManager. Restart repeats the layer, system and
 * entity setup on the map already loaded.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using AndResistanceWasFutile.Components;
using AndResistanceWasFutile.Graphics;
using AndResistanceWasFutile.Managers;
using AndResistanceWasFutile.Systems;
using IrrKlang;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using Render;

namespace AndResistanceWasFutile
{
    public class World
    {
        public readonly Renderer Renderer;
        public Map Map;
        public int CurrentFrame;
        public ISoundEngine Engine = new ISoundEngine();

        public World(int width, int height)
        {
            // The map comes from the application's startup folder; later code indexes Layers up to
            // 8, so the file must hold at least nine layers.
            Map = Map.Load(Path.Combine(Application.StartupPath, "escape.xml"));

            Renderer = new Renderer(width, height, "Escape");
            Renderer.SetupScreen();
            // SetupShaders returns the location that SetupUniforms takes once the textures are
            // loaded.
            int loc = Renderer.SetupShaders();
            // Every layer's TextureId must be set here before InitLayer, which copies it into the
            // batch it builds.
            foreach (var layer in Map.Layers)
                layer.TextureId = Renderer.SetupTexture(layer.Path);
            Renderer.SetupUniforms(loc);
            // Every layer gets its VAO first, because UpdateStaticLayer and UpdateDynamicLayer
            // pass the VaoId that InitLayer stores back to the renderer.
            foreach (var layer in Map.Layers)
                InitLayer(layer);
            // Uploads every layer's sprites once; layers not re-uploaded in UpdateFrame keep this
            // data.
            foreach (var layer in Map.Layers)
                UpdateStaticLayer(layer);

            // Subscribed before Run so the loop started there calls UpdateFrame.
            Renderer.UpdateFrame += UpdateFrame;
            // Systems come before entities because SetupEntities fetches each system through
            // SystemManager.GetSystem.
            SetupSystems();
            SetupEntities();

            // Started last, so the first UpdateFrame finds every system and entity in place.
            Renderer.Run(60);
        }

        /// <summary>
        /// Rebuilds each layer's VAO and upload, then registers a fresh set of systems and
        /// entities; the map is not reloaded and CurrentFrame keeps counting.
        /// </summary>
        public void Restart()
        {
            foreach (var layer in Map.Layers)
                InitLayer(layer);
            foreach (var layer in Map.Layers)
                UpdateStaticLayer(layer);

            SetupSystems();
            SetupEntities();
        }

        /// <summary>
        /// Registers one instance of each system, each given this world; the generic GetSystem
        /// calls later look them up by type.
        /// </summary>
        private void SetupSystems()
        {
            SystemManager.RegisterSystem(new RenderSystem(this));
            SystemManager.RegisterSystem(new PositionSystem(this));
            SystemManager.RegisterSystem(new CollisionSystem(this));
            SystemManager.RegisterSystem(new PhysicsSystem(this));
            SystemManager.RegisterSystem(new HidSystem(this));
            SystemManager.RegisterSystem(new CameraSystem(this));
            SystemManager.RegisterSystem(new AnimationSystem(this));
            SystemManager.RegisterSystem(new ScriptSystem(this));
            SystemManager.RegisterSystem(new SpawnSystem(this));
        }

        private void SetupEntities()
        {
            //Player-Head
            var player = new Entity();
            // The head takes the first layer-3 sprite, its own input and FulComponent components,
            // and registration with most systems.
            TagManager.RegisterEntityName("player", player);
            ComponentManager.RegisterComponent(new MouseComponent(), player);
            ComponentManager.RegisterComponent(new KeyComponent(), player);
            ComponentManager.RegisterComponent(new FulComponent(), player);

            SystemManager.GetSystem<RenderSystem>().RegisterEntity(player, new RenderComponent { LayerId = 3, RenderInfo = Map.Layers[3].Sprites[0] });
            // These registrations come before the body and cannon, which read the player's
            // PositionComponent and VelocityComponent.
            SystemManager.GetSystem<PositionSystem>().RegisterEntity(player);
            SystemManager.GetSystem<PhysicsSystem>().RegisterEntity(player);
            SystemManager.GetSystem<CollisionSystem>().RegisterEntity(player);
            SystemManager.GetSystem<HidSystem>().RegisterEntity(player);
            SystemManager.GetSystem<CameraSystem>().RegisterEntity(player);
            // Behaviour script read from player.txt beside the executable.
            SystemManager.GetSystem<ScriptSystem>().RegisterEntity(player, new ScriptComponent { ScriptPath = Path.Combine(Application.StartupPath, "player.txt") });
            SystemManager.GetSystem<AnimationSystem>().RegisterEntity(player, new AnimationComponent { NoFrames = 0, Speed = 5, StartFrame = 0, Repeat = 0 });

            //Player-Body
            var body = new Entity();
            // The body takes the components returned by the player's GetComponent instead of
            // registering with PositionSystem or PhysicsSystem itself; it only renders the second
            // layer-3 sprite and animates.
            body.RegisterComponent(player.GetComponent<PositionComponent>());
            body.RegisterComponent(player.GetComponent<VelocityComponent>());

            SystemManager.GetSystem<RenderSystem>().RegisterEntity(body,
                new RenderComponent { LayerId = 3, RenderInfo = Map.Layers[3].Sprites[1] });
            SystemManager.GetSystem<AnimationSystem>().RegisterEntity(body,
                new AnimationComponent { NoFrames = 6, Speed = 5, StartFrame = 12, Repeat = 10000 });
            
            //Cannon
            var cannon = new Entity();
            // The cannon carries the player tag, takes the head's Position and Velocity in the
            // same way, and has its own input components and cannon.txt script.
            TagManager.RegisterEntityTag("player", cannon);
            cannon.RegisterComponent(player.GetComponent<PositionComponent>());
            cannon.RegisterComponent(player.GetComponent<VelocityComponent>());
            ComponentManager.RegisterComponent(new MouseComponent(), cannon);
            ComponentManager.RegisterComponent(new KeyComponent(), cannon);

            SystemManager.GetSystem<HidSystem>().RegisterEntity(cannon);
            SystemManager.GetSystem<RenderSystem>().RegisterEntity(cannon, new RenderComponent { LayerId = 3, RenderInfo = Map.Layers[3].Sprites[2] });
            SystemManager.GetSystem<AnimationSystem>().RegisterEntity(cannon, new AnimationComponent { NoFrames = 0, Speed = 5, StartFrame = 31, Repeat = 0 });
            SystemManager.GetSystem<ScriptSystem>().RegisterEntity(cannon, new ScriptComponent { ScriptPath = Path.Combine(Application.StartupPath, "cannon.txt") });

            //Blocks
            foreach (var r in Map.Layers[1].Sprites)
            {
                // One solid block entity per layer-1 sprite, each rendering that sprite and
                // registered for positioning.
                var block = new Entity();
                TagManager.RegisterEntityTag("block", block);
                ComponentManager.RegisterComponent(new SolidComponent(), block);

                SystemManager.GetSystem<RenderSystem>().RegisterEntity(block, new RenderComponent { LayerId = 1, RenderInfo = r });
                SystemManager.GetSystem<PositionSystem>().RegisterEntity(block);
            }

            //Parallax
            ComponentManager.RegisterComponent(new ParallaxComponent { LayerId = 1, ParallaxFactorX = 0.25f, ParallaxFactorY = -0.01f}, new Entity());
            // Each parallax entity holds only a ParallaxComponent naming a layer and its X and Y
            // factors; no reference to these entities is kept.
            ComponentManager.RegisterComponent(new ParallaxComponent { LayerId = 2, ParallaxFactorY = 0.3f }, new Entity());
            ComponentManager.RegisterComponent(new ParallaxComponent { LayerId = 3, ParallaxFactorY = 0.3f }, new Entity());
            ComponentManager.RegisterComponent(new ParallaxComponent { LayerId = 5, ParallaxFactorY = 0.3f }, new Entity());
            ComponentManager.RegisterComponent(new ParallaxComponent { LayerId = 6, ParallaxFactorX = 1f, ParallaxFactorY = 0.3f }, new Entity());
            ComponentManager.RegisterComponent(new ParallaxComponent { LayerId = 7, ParallaxFactorX = 1.2f, ParallaxFactorY = 0.3f }, new Entity());
            ComponentManager.RegisterComponent(new ParallaxComponent { LayerId = 8, ParallaxFactorX = 1.5f, ParallaxFactorY = 0.3f }, new Entity());

            var parallaxTitle = new Entity();
            // Title and stars are registered by name in TagManager; the braces below only scope
            // variables.
            TagManager.RegisterEntityName("title", parallaxTitle);
            {
                ComponentManager.RegisterComponent(new ParallaxComponent { LayerId = 9, ParallaxFactorX = 0.485f, ParallaxFactorY = 0 }, parallaxTitle);

                var parallaxStars = new Entity();
                TagManager.RegisterEntityName("parallax", parallaxStars);
                {
                    ComponentManager.RegisterComponent(new ParallaxComponent { LayerId = 4, ParallaxFactorY = 0.3f }, parallaxStars);

                    // The enemy the spawn buttons copy, not a button itself.
                    var enemyBlueprint = new Entity();
                    ComponentManager.RegisterComponent(new MouseComponent(), enemyBlueprint);

                    // The blueprint renders the first layer-2 sprite and has position; the
                    // SpawnComponent entries below name it as the template to copy.
                    SystemManager.GetSystem<RenderSystem>().RegisterEntity(enemyBlueprint, new RenderComponent { LayerId = 2, RenderInfo = Map.Layers[2].Sprites[0] });
                    SystemManager.GetSystem<PositionSystem>().RegisterEntity(enemyBlueprint);
                    {
                        // Copy counts per spawn button in layer-5 sprite order: the third button,
                        // for example, gets copies[2] = 10. Layer 5 may hold at most 12 sprites,
                        // or copies[count] throws.
                        var copies = new List<int> { 1, 5, 10, 40, 70, 30, 200, 20, 50, 400, 1, 1 };
                        var count = 0;

                        foreach (var r in Map.Layers[5].Sprites)
                        {
                            var button = new Entity();
                            // The next line expects this registration to have given the button a
                            // VelocityComponent; DX is set to zero there.
                            SystemManager.GetSystem<PositionSystem>().RegisterEntity(button);
                            button.GetComponent<VelocityComponent>().DX = 0;
                            SystemManager.GetSystem<RenderSystem>().RegisterEntity(button, new RenderComponent { LayerId = 5, RenderInfo = r });
                            // A bare SpawnComponent on the button itself, separate from the
                            // configured one held inside the trigger.
                            button.RegisterComponent(new SpawnComponent());

                            // The trigger holds the components to apply when hit: spawn copies of
                            // the blueprint and play a four-frame animation; Hit starts at -1.
                            ComponentManager.RegisterComponent(
                                new TriggerComponent
                                {
                                    Component = new List<IComponent>
                                    {
                                        new SpawnComponent{ Blueprint = enemyBlueprint, Copies = copies[count] },
                                        new AnimationComponent{ NoFrames = 4, Speed = 5, StartFrame = 2}
                                    },
                                    Entity = button,
                                    Hit = -1
                                }, button
                            );
                            // Keeps count equal to the sprite index, so each button takes its own
                            // entry from copies.
                            count++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Systems run in this order each frame: physics and collision, then input and scripts,
        /// then position, animation, camera and rendering, with spawning last.
        /// </summary>
        private void UpdateFrame(object sender, FrameEventArgs e)
        {
            SystemManager.GetSystem<PhysicsSystem>().Update();
            SystemManager.GetSystem<CollisionSystem>().Update();
            SystemManager.GetSystem<HidSystem>().Update();
            SystemManager.GetSystem<ScriptSystem>().Update();
            SystemManager.GetSystem<PositionSystem>().Update();
            SystemManager.GetSystem<AnimationSystem>().Update();
            SystemManager.GetSystem<CameraSystem>().Update();
            SystemManager.GetSystem<RenderSystem>().Update();
            SystemManager.GetSystem<SpawnSystem>().Update();

            // Counts completed updates since the world was built.
            CurrentFrame++;

            // Only these layers are re-sent every frame; the others keep the data uploaded by
            // UpdateStaticLayer.
            UpdateDynamicLayer(Map.Layers[2]);
            UpdateDynamicLayer(Map.Layers[3]);
            UpdateDynamicLayer(Map.Layers[4]);
            UpdateDynamicLayer(Map.Layers[5]);
            UpdateDynamicLayer(Map.Layers[8]);
        }

        /// <summary>
        /// Re-sends the layer's current sprites into the VAO made by InitLayer, using a batch Size
        /// of 1000 and the DynamicDraw hint.
        /// </summary>
        public void UpdateDynamicLayer(Layer layer)
        {
            var batch = new VertexBatch { TexId = layer.TextureId, Size = 1000, VaoId = layer.VaoId };
            Renderer.Render(batch, layer.Sprites, BufferUsageHint.DynamicDraw);
        }

        /// <summary>
        /// Same upload as UpdateDynamicLayer but with the StreamDraw hint; it runs for every layer
        /// during setup and Restart.
        /// </summary>
        private void UpdateStaticLayer(Layer layer)
        {
            var batch = new VertexBatch { TexId = layer.TextureId, Size = 1000, VaoId = layer.VaoId };
            Renderer.Render(batch, layer.Sprites, BufferUsageHint.StreamDraw);
        }

        /// <summary>
        /// The batch has no VaoId yet, so rendering an empty vertex list leaves the renderer's
        /// VaoId on it; that id is saved on the layer for every later upload.
        /// </summary>
        private void InitLayer(Layer layer)
        {
            var batch = new VertexBatch { TexId = layer.TextureId, Size = 1000 };
            Renderer.Render(batch, new List<Vertex>(), BufferUsageHint.DynamicDraw);
            layer.VaoId = batch.VaoId;
        }
    }
}
