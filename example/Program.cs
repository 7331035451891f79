// The start: the game comes up with the plug-ins folder (the plug-in's build output, or the
// folder given as the argument), then each line of standard input is typed into the local
// player's chat, with frames run after it. The program ends at the end of input.
using Example;

Game.Start(args.Length > 0 ? args[0] : Game.DefaultPluginFolder);
for (string line; (line = System.Console.ReadLine()) != null;)
    Game.Type(line);
