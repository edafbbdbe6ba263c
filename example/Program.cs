// The example: starts the game with the plug-in's survivor and plays it from typed commands.
using System;
using System.Globalization;
using Host;
using RoR2;
using UnityEngine;

static class Program
{
    /// <summary>
    /// Parses with the invariant culture, so "1.5" reads the same under any system locale; text
    /// that is not a number throws FormatException, which the command loop reports.
    /// </summary>
    static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    static int Main(string[] args)
    {
        uint skin = 0; ulong seed = 0; string config = null;
        // Arguments are read as flag/value pairs, and the i + 1 bound drops a trailing flag that
        // has no value. An unknown flag is skipped together with the word after it. For example,
        // "--seed 7 --skin" sets seed 7 and ignores the lone --skin.
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--skin") skin = uint.Parse(args[i + 1]);
            else if (args[i] == "--seed") seed = ulong.Parse(args[i + 1]);
            else if (args[i] == "--config-dir") config = args[i + 1];
        }
        var game = new Game(typeof(Sora.MainPlugin).Assembly, skin, seed, config);
        Console.WriteLine("started: the player is body #0 (" + game.player.name + ")");
        string line;
        // Runs until input ends, when ReadLine gives null, and then exits with 0.
        while ((line = Console.ReadLine()) != null)
        {
            var w = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // Blank lines and lines whose first word starts with # are skipped, so command scripts
            // can carry comments.
            if (w.Length == 0 || w[0].StartsWith("#")) continue;
            try
            {
                switch (w[0])
                {
                    // Prints the number returned by Spawn with a leading #, in the same form as
                    // the "body #0" banner.
                    case "spawn": Console.WriteLine("#" + game.Spawn(w[1], new Vector3(F(w[2]), F(w[3]), F(w[4])))); break;
                    case "hold": game.Hold(w[1]); break;
                    case "release": game.Release(w[1]); break;
                    case "press": game.Press(w[1]); break;
                    case "move": game.move = new Vector3(F(w[1]), 0, F(w[2])); break;
                    case "aim": game.aim = new Vector3(F(w[1]), F(w[2]), F(w[3])); break;
                    case "tick": game.Tick(w.Length > 1 ? int.Parse(w[1]) : 1); break;
                    case "give": game.Give(w[1], w.Length > 2 ? int.Parse(w[2]) : 1); break;
                    case "damage":
                        // The attacker is passed only for the exact form "damage <target> <amount>
                        // from <source>". Any other tail, including a lone "from", gives a null
                        // attacker.
                        game.Damage(int.Parse(w[1]), F(w[2]), w.Length > 4 && w[3] == "from" ? int.Parse(w[4]) : (int?)null);
                        break;
                    case "shoot": game.Shoot(int.Parse(w[1])); break;
                    case "select": game.Select(); break;
                    case "deselect": game.Deselect(); break;
                    case "win":
                        // Only "monsoon" and "easy" are accepted; any other word throws
                        // ArgumentException, which the loop reports.
                        game.Win(w[1] == "monsoon" ? DifficultyIndex.Hard : w[1] == "easy" ? DifficultyIndex.Easy : throw new ArgumentException("win monsoon or win easy"));
                        break;
                    case "status": Console.Write(game.Status()); break;
                    default: throw new ArgumentException("unknown command " + w[0]);
                }
            }
            catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException || e is OverflowException)
            {
                // A missing word shows up as IndexOutOfRangeException from w[i]. These four
                // exception types are printed and the loop goes on. Any other exception, such as
                // one thrown inside Game, is not caught and ends the program.
                Console.WriteLine("error: " + e.Message);
            }
        }
        return 0;
    }
}
