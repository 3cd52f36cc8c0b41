// Stand-in for the game the launcher starts: prints its arguments and ends; not the real game.
using System;

static class Game
{
    static void Main(string[] args)
    {
        Console.WriteLine("Game started with arguments: " + string.Join(" ", args));
    }
}
