/*
 * Sends each line read from standard input to Game and prints its status reply, until input ends.
 */
using System;

Game game = new Game();
for (string line; (line = Console.ReadLine()) != null;)
{
    Console.WriteLine(game.Do(line));
}
