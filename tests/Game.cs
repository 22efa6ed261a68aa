using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using AndResistanceWasFutile;
using AndResistanceWasFutile.Managers;
using AndResistanceWasFutile.Systems;
using OpenTK.Graphics.OpenGL;

/// <summary>
/// Starts the game as Program does, on a thread of its own, and runs test steps on its loop
/// thread after a frame. World keeps its entities and systems in static managers, so each game
/// runs in a process of its own: see <see cref="Isolated"/>. Input comes from xdotool, as a
/// player's would.
/// </summary>
public sealed class Game : IDisposable
{
    public readonly World World;
    private readonly StringWriter _console = new StringWriter();
    private readonly TextWriter _output;
    private readonly Thread _thread;
    private readonly BlockingCollection<Action> _steps = new BlockingCollection<Action>();
    private Exception _failure;

    public Game()
    {
        _output = TextWriter.Synchronized(_console);
        Console.SetOut(_output);
        _thread = new Thread(() =>
        {
            try
            {
                new World(640, 480);
            }
            catch (Exception e)
            {
                _failure = e;
            }
        });
        _thread.Start();
        var worldField = typeof(SpawnSystem).GetField("_world", BindingFlags.NonPublic | BindingFlags.Instance);
        World = (World) worldField.GetValue(Until(() => SystemManager.GetSystem<SpawnSystem>()));
        World.Renderer.UpdateFrame += (sender, e) =>
        {
            Action step;
            while (_steps.TryTake(out step))
                step();
        };
        Do(w => w.CurrentFrame);
        Xdotool("windowfocus --sync " + World.Renderer.WindowInfo.Handle);
    }

    /// <summary>
    /// Runs step on the loop thread after the next frame and returns what it gives.
    /// </summary>
    public T Do<T>(Func<World, T> step)
    {
        T result = default(T);
        Exception error = null;
        var done = new ManualResetEventSlim();
        _steps.Add(() =>
        {
            try
            {
                result = step(World);
            }
            catch (Exception e)
            {
                error = e;
            }
            done.Set();
        });
        Until(() => done.IsSet);
        if (error != null)
            throw new Exception("step failed", error);
        return result;
    }

    /// <summary>
    /// What the game has printed so far.
    /// </summary>
    public string Output()
    {
        // The synchronized writer locks itself while it writes.
        lock (_output)
            return _console.ToString();
    }

    /// <summary>
    /// Waits up to ten seconds for condition, which runs on the loop thread, to hold.
    /// </summary>
    public void WaitFor(Func<World, bool> condition)
    {
        Until(() => Do(condition));
    }

    public void Frames(int count)
    {
        int end = Do(w => w.CurrentFrame) + count;
        WaitFor(w => w.CurrentFrame >= end);
    }

    /// <summary>
    /// The colour of a window pixel, from the top-left, in the last frame drawn: Mesa keeps it in
    /// the back buffer after the swap.
    /// </summary>
    public int[] Pixel(int x, int y)
    {
        return Do(w =>
        {
            var rgb = new byte[3];
            GL.ReadBuffer(ReadBufferMode.Back);
            GL.ReadPixels(x, w.Renderer.Height - 1 - y, 1, 1, PixelFormat.Rgb, PixelType.UnsignedByte, rgb);
            return new int[] { rgb[0], rgb[1], rgb[2] };
        });
    }

    public static void Xdotool(string arguments)
    {
        using (var process = Process.Start(new ProcessStartInfo("xdotool", arguments) { UseShellExecute = false }))
            process.WaitForExit();
    }

    private T Until<T>(Func<T> value)
    {
        var clock = Stopwatch.StartNew();
        while (true)
        {
            try
            {
                T result = value();
                if (!Equals(result, default(T)))
                    return result;
            }
            catch (Exception) when (clock.Elapsed.TotalSeconds < 10)
            {
            }
            if (_failure != null || !_thread.IsAlive)
                throw new Exception("the game stopped", _failure);
            if (clock.Elapsed.TotalSeconds > 10)
                throw new TimeoutException();
            Thread.Sleep(10);
        }
    }

    public void Dispose()
    {
        Xdotool("keyup a d space");
        Do(w =>
        {
            w.Renderer.Exit();
            return true;
        });
        _thread.Join();
    }
}

/// <summary>
/// Runs a test's body in a process of its own, started from this folder as the game is, so that
/// each game starts from empty managers and finds its files where Application.StartupPath points.
/// </summary>
public static class Isolated
{
    public static void Main(string[] args)
    {
        typeof(GameTests).GetMethod(args[0], BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
    }

    public static void Run(Action body)
    {
        var start = new ProcessStartInfo("mono", "\"" + new Uri(typeof(Isolated).Assembly.CodeBase).LocalPath + "\" " + body.Method.Name)
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true
        };
        using (var process = Process.Start(start))
        {
            var error = process.StandardError.ReadToEndAsync();
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            if (process.ExitCode != 0)
                throw new Exception(output + error.Result);
        }
    }
}
