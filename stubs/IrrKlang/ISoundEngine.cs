// Stand-in for the irrKlang sound engine, a native Windows sound library that no package
// registry serves. It plays nothing: it only reports each sound the game asks for.
using System;

namespace IrrKlang
{
    public class ISoundEngine
    {
        public void Play2D(string soundFileName, bool playLooped)
        {
            Console.WriteLine("sound stand-in: Play2D " + soundFileName + (playLooped ? " (looped)" : ""));
        }
    }
}
