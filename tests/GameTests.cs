/*
 * Plays the running game through xdotool and checks what it shows and holds: layers drawn where
 * the map puts them, walking and the following camera, shooting, rapid fire, clearing the overlay,
 * buttons that spawn enemies, enemies that land and hurt the player, and a restart. Each [Fact]
 * only hands a private static body to Isolated.Run, which starts a new process that calls that
 * body by its method name, so every body starts from empty managers. A body builds a Game, sends
 * keys and mouse events, then reads state with Do or WaitFor on the loop thread and window colours
 * with Pixel.
 */
using System.Linq;
using AndResistanceWasFutile;
using AndResistanceWasFutile.Components;
using AndResistanceWasFutile.Managers;
using AndResistanceWasFutile.Systems;
using OpenTK.Graphics.OpenGL;
using Xunit;

/// <summary>
/// What the running game does, each in a game of its own, played through xdotool. Window pixels
/// are those of the placeholder colours that escape.xml's layers use.
/// </summary>
public class GameTests
{
    /// <summary>
    /// Each colour is an RGB triple of 0 to 255, in the form Game.Pixel returns, so Assert.Equal
    /// compares them element by element.
    /// </summary>
    private static readonly int[] Background = { 20, 20, 60 };
    private static readonly int[] Ground = { 120, 80, 40 };
    private static readonly int[] Player = { 60, 200, 60 };
    private static readonly int[] Button = { 230, 200, 40 };
    private static readonly int[] Overlay = { 200, 200, 220 };
    private static readonly int[] Title = { 240, 140, 20 };

    /// <summary>
    /// The player is looked up by name on each read, so after a restart it is the new world's
    /// player.
    /// </summary>
    private static Entity PlayerEntity
    {
        get { return TagManager.GetEntityByName("player"); }
    }

    /// <summary>
    /// The World parameter is unused; it lets the method serve directly as a Func&lt;World,
    /// float&gt; for Do and WaitFor.
    /// </summary>
    private static float PlayerX(World world)
    {
        return PlayerEntity.GetComponent<PositionComponent>().X;
    }

    /// <summary>
    /// Holds key until the player has passed x.
    /// </summary>
    private static void WalkRightPast(Game game, float x)
    {
        Game.Xdotool("keydown d");
        // Movement goes on each frame until the key is released, so the player ends somewhat past
        // x.
        game.WaitFor(w => PlayerX(w) > x);
        Game.Xdotool("keyup d");
    }

    /// <summary>
    /// Moves the pointer onto the middle of an entity drawn on a layer that follows the player.
    /// </summary>
    private static void PointAt(Game game, Entity entity)
    {
        // The position is read on the loop thread, where the game writes it.
        var point = game.Do(w =>
        {
            var position = entity.GetComponent<PositionComponent>();
            // The window is 640 by 480 with the camera in its middle, so X is 320 plus the
            // entity's distance from the player plus the camera's 100 and 8 to reach the middle of
            // a 16-pixel sprite; game Y grows upward, so it is subtracted from 240 after the
            // offset of 78. For the player at Y -260 this gives 320 + 0 + 100 + 8 = 428 and 240 -
            // (-260 + 78 + 8) = 414.
            return new[] { 320 + (int) position.X - (int) PlayerX(w) + 100 + 8, 240 - ((int) position.Y + 78 + 8) };
        });
        Game.Xdotool("mousemove --window " + game.World.Renderer.WindowInfo.Handle + " " + point[0] + " " + point[1]);
    }

    [Fact]
    public void StartDrawsEveryLayerWhereTheMapPutsIt()
    {
        Isolated.Run(Start);
    }

    private static void Start()
    {
        using (var game = new Game())
        {
            game.Do(w =>
            {
                Assert.Equal("Escape", w.Renderer.Title);
                Assert.Equal(640, w.Renderer.ClientSize.Width);
                Assert.Equal(480, w.Renderer.ClientSize.Height);
                Assert.Equal(10, w.Map.Layers.Length);
                // Every one of the ten layers got a texture and a vertex array of its own, none of
                // them 0.
                Assert.Equal(10, w.Map.Layers.Select(l => l.TextureId).Where(id => id != 0).Distinct().Count());
                Assert.Equal(10, w.Map.Layers.Select(l => l.VaoId).Where(id => id != 0).Distinct().Count());
                Assert.Equal(-260, PlayerEntity.GetComponent<PositionComponent>().Y);
                Assert.NotEmpty(ComponentManager.GetEntities<TriggerComponent>());
                return true;
            });
            // Layer 0 has no offset; the title and the overlay are drawn over it, the player at the
            // camera's X offset of 100 and the "parallax" Y offset of 78.
            Assert.Equal(Background, game.Pixel(5, 5));
            // The title is drawn at the top middle and the overlay below it.
            Assert.Equal(Title, game.Pixel(320, 60));
            Assert.Equal(Overlay, game.Pixel(320, 140));
            // Found as in PointAt: 428 and 414 are the player's middle.
            Assert.Equal(Player, game.Pixel(428, 414));
            Assert.Equal(Button, game.Pixel(578, 416));
            Assert.Equal(Ground, game.Pixel(320, 475));
        }
    }

    [Fact]
    public void WalkingMovesThePlayerAndTheCameraFollows()
    {
        Isolated.Run(Walk);
    }

    private static void Walk()
    {
        using (var game = new Game())
        {
            float start = game.Do(PlayerX);
            var bodyFrames = new System.Collections.Generic.HashSet<float>();
            Game.Xdotool("keydown d");
            // HashSet.Add is false for a column already seen, so this only holds on a frame that
            // shows a third new column of the player's walk strip.
            game.WaitFor(w => bodyFrames.Add(w.Map.Layers[3].Sprites[1].TextureCoord.X) && bodyFrames.Count == 3);
            game.WaitFor(w => PlayerX(w) > start + 60);
            Game.Xdotool("keyup d");
            float right = game.Do(PlayerX);

            // The camera follows, so the player stays at the same window pixel after moving 60.
            Assert.Equal(Player, game.Pixel(428, 414));
            Assert.Equal(Background, game.Pixel(470, 60));
            Assert.All(bodyFrames, x => Assert.InRange(x, 12 * 16, 17 * 16));

            Game.Xdotool("keydown a");
            game.WaitFor(w => PlayerX(w) < right - 20);

            // A position handed to PositionSystem is the one it moves, and an animation that keeps
            // StartFrame's default stays on its strip when it wraps round.
            var position = new PositionComponent();
            // The render data is a copy of the enemy blueprint on layer 2, and AnimationSystem
            // writes its frames into this same object.
            var render = new RenderComponent { LayerId = 2, RenderInfo = game.Do(w => w.Map.Layers[2].Sprites[0]) };
            var animation = new AnimationComponent { Repeat = 1 };
            game.Do(w =>
            {
                var sprite = new Entity();
                // Registering with PositionSystem also gives the entity a VelocityComponent, which
                // is set just below.
                SystemManager.GetSystem<PositionSystem>().RegisterEntity(sprite, position);
                SystemManager.GetSystem<RenderSystem>().RegisterEntity(sprite, render);
                SystemManager.GetSystem<AnimationSystem>().RegisterEntity(sprite, animation);
                sprite.GetComponent<VelocityComponent>().DX = -1;
                return true;
            });
            var columns = new System.Collections.Generic.HashSet<float>();
            // Columns are read on each frame until Repeat, which starts at 1, has run below zero.
            game.WaitFor(w =>
            {
                columns.Add(render.RenderInfo.TextureCoord.X / 16);
                return animation.Repeat < 0;
            });
            Assert.All(columns, column => Assert.InRange(column, 0, 3));
            Assert.True(position.X > 0);
        }
    }

    [Fact]
    public void ShootingKillsTheEnemyUnderTheCursorOnly()
    {
        Isolated.Run(Shoot);
    }

    private static void Shoot()
    {
        using (var game = new Game())
        {
            // Passing X 170 sets off the first enemy, which is waited for until it has landed.
            WalkRightPast(game, 170);
            game.WaitFor(w => TagManager.GetEntitiesByTag("enemies").Any(e => e.GetComponent<CollisionComponent>().Hit));
            Entity enemy = game.Do(w => TagManager.GetEntitiesByTag("enemies").Single());

            // A click at 100,100 is away from the enemy: the shot is fired, its sound printed, but
            // the title shows no kill.
            Game.Xdotool("mousemove --window " + game.World.Renderer.WindowInfo.Handle + " 100 100 mousedown 1");
            game.WaitFor(w => game.Output().Contains("pang2.wav"));
            Game.Xdotool("mouseup 1");
            Assert.Equal("Escape", game.World.Renderer.Title);

            PointAt(game, enemy);
            Game.Xdotool("mousedown 1");
            // The button stays down until the enemy dies, as a held left button keeps firing.
            game.WaitFor(w => enemy.GetComponent<FulComponent>().Dead);
            // cannon.txt shows the cannon's firing frame while the left button fires.
            game.WaitFor(w => w.Map.Layers[3].Sprites[2].TextureCoord.X == 30 * 16);
            Game.Xdotool("mouseup 1");
            game.WaitFor(w => w.Map.Layers[3].Sprites[2].TextureCoord.X == 31 * 16);

            int health = game.Do(w => PlayerEntity.GetComponent<FulComponent>().Health);
            // One kill changes the title to the score with the player's current health.
            Assert.Equal("And resistance was futile. Kills:1 Health: " + health, game.World.Renderer.Title);
            Entity blood = game.Do(w => TagManager.GetEntitiesByTag("blood").Single());
            Assert.Equal(4, blood.GetComponent<RenderComponent>().LayerId);

            // The dead enemy comes to rest and the blood falls below the floor: both are removed.
            game.WaitFor(w => !TagManager.GetEntitiesByTag("enemies").Any() && !TagManager.GetEntitiesByTag("blood").Any());
        }
    }

    [Fact]
    public void HoldingTheRightButtonFiresEveryFiveFrames()
    {
        Isolated.Run(RapidFire);
    }

    private static void RapidFire()
    {
        using (var game = new Game())
        {
            // The right button only sets the fire rate here; the left button then does the firing.
            Game.Xdotool("mousemove --window " + game.World.Renderer.WindowInfo.Handle + " 100 100 mousedown 3");
            game.WaitFor(w => PlayerEntity.GetComponent<FulComponent>().FireRate == 5);
            Game.Xdotool("mouseup 3");
            int start = game.Do(w => w.CurrentFrame);
            Game.Xdotool("mousedown 1");
            // Lines are counted from all the output so far, so six sounds mean six shots in all.
            game.WaitFor(w => game.Output().Split('\n').Count(line => line.Contains("pang2.wav")) >= 6);
            Game.Xdotool("mouseup 1");

            // A shot comes every FireRate counts; the cannon counts one more on each shot's frame,
            // so at a fire rate of 5 six shots take about 24 frames (some 250 at the rate of 50).
            Assert.InRange(game.Do(w => w.CurrentFrame) - start, 20, 30);
        }
    }

    [Fact]
    public void SpaceClearsTheOverlay()
    {
        Isolated.Run(DismissOverlay);
    }

    private static void DismissOverlay()
    {
        using (var game = new Game())
        {
            Game.Xdotool("keydown space");
            // Layer 8 holds the overlay; once its sprites are gone, two more frames make sure a
            // frame without it has been drawn before the pixel is read.
            game.WaitFor(w => w.Map.Layers[8].Sprites.Count == 0);
            game.Frames(2);

            Assert.Equal(Background, game.Pixel(320, 140));
        }
    }

    [Fact]
    public void ButtonsPlayOnceAndPutOutTheirEnemies()
    {
        Isolated.Run(Spawn);
    }

    private static void Spawn()
    {
        using (var game = new Game())
        {
            // Passing X 370 reaches the buttons, which go on spawning until at least six enemies
            // are out.
            WalkRightPast(game, 370);
            game.WaitFor(w => TagManager.GetEntitiesByTag("enemies").Count >= 6);
            var buttons = game.Do(w => ComponentManager.GetEntities<TriggerComponent>());
            // The second button's animation is waited for until it has run out, so the checks
            // below see the buttons after they have played.
            game.WaitFor(w => buttons[1].GetComponent<AnimationComponent>().Repeat < 0);

            game.Do(w =>
            {
                var blueprint = w.Map.Layers[2].Sprites[0];
                // Still exactly six enemies after both buttons have played: none plays twice.
                Assert.Equal(6, TagManager.GetEntitiesByTag("enemies").Count);
                foreach (Entity button in buttons.Take(2))
                {
                    // Each button rests on column 5 of its strip with no copies left to spawn.
                    Assert.Equal(5 * 16, button.GetComponent<RenderComponent>().RenderInfo.TextureCoord.X);
                    Assert.True(button.GetComponent<SpawnComponent>().Copies <= 0);
                }
                foreach (Entity enemy in TagManager.GetEntitiesByTag("enemies"))
                {
                    // Spawned enemies take the blueprint's layer and size.
                    Assert.Equal(2, enemy.GetComponent<RenderComponent>().LayerId);
                    Assert.Equal(blueprint.Size, enemy.GetComponent<RenderComponent>().RenderInfo.Size);
                }
                return true;
            });
        }
    }

    [Fact]
    public void EnemiesLandWalkToThePlayerAndHurtIt()
    {
        Isolated.Run(EnemiesLive);
    }

    private static void EnemiesLive()
    {
        using (var game = new Game())
        {
            WalkRightPast(game, 170);
            game.WaitFor(w => TagManager.GetEntitiesByTag("enemies").Count == 1);
            Entity enemy = game.Do(w => TagManager.GetEntitiesByTag("enemies")[0]);
            var frames = new System.Collections.Generic.HashSet<float>();
            // As in Walk, three distinct columns show that the enemy's walk animation runs.
            game.WaitFor(w => frames.Add(enemy.GetComponent<RenderComponent>().RenderInfo.TextureCoord.X) && frames.Count == 3);
            game.WaitFor(w => enemy.GetComponent<CollisionComponent>().Hit);

            game.WaitFor(w => PlayerEntity.GetComponent<FulComponent>().Health < 1000);
            game.Do(w =>
            {
                var position = enemy.GetComponent<PositionComponent>();
                // The enemy has landed near the floor at -260 and reached the player within a
                // sprite's width.
                Assert.InRange(position.Y, -300, -220);
                Assert.InRange(position.X - PlayerX(w), -16, 16);
                return true;
            });
            // The game prints a line holding "out: " by the time the player has been hurt.
            Assert.Contains("out: ", game.Output());
        }
    }

    [Fact]
    public void RestartGivesEveryLayerNewBuffersAndTheGameGoesOn()
    {
        Isolated.Run(Restart);
    }

    private static void Restart()
    {
        using (var game = new Game())
        {
            // Vertex array ids are read before the restart to compare with those after it.
            int[] before = game.Do(w => w.Map.Layers.Select(l => l.VaoId).ToArray());
            var hid = game.Do(w => SystemManager.GetSystem<HidSystem>());

            game.Do(w =>
            {
                // The restart runs on the loop thread, where the OpenGL context is current, and
                // ten frames let the new world draw.
                w.Restart();
                return true;
            });
            game.Frames(10);

            int[] after = game.Do(w => w.Map.Layers.Select(l => l.VaoId).ToArray());
            Assert.All(Enumerable.Range(0, 10), i => Assert.NotEqual(before[i], after[i]));
            Assert.Equal(10, after.Distinct().Count());
            // GL.IsVertexArray needs the context, so it too runs inside Do.
            Assert.True(game.Do(w => after.All(GL.IsVertexArray)));
            // The restart builds a new HidSystem rather than keeping the old one.
            Assert.NotSame(hid, game.Do(w => SystemManager.GetSystem<HidSystem>()));
            Assert.Equal(Background, game.Pixel(5, 5));
            Assert.Equal(Title, game.Pixel(320, 60));
        }
    }
}
