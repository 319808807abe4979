/*
 * Runs the game, and if any exception escapes it, runs CrashDebugGame with that exception instead.
 */
using System;

namespace Element
{
    static class Program
    {
        static void Main(string[] args)
        {
            try
            {
                using (ElementGame game = new ElementGame())
                {
                    game.Run();
                }
            }
            catch (Exception e)
            {
                using (CrashDebugGame crashGame = new CrashDebugGame(e))
                {
                    crashGame.Run();
                }
            }
        }
    }
}
