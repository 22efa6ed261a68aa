/*
 * Entry point: builds a 640 by 480 World and keeps it in a static field.
 */
using System;

namespace AndResistanceWasFutile
{
    internal static class Program
    {
        public static World w;

        [STAThread]
        public static void Main()
        {
            w = new World(640, 480);
        }
    }
}
