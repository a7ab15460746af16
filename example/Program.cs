// Starts the game with the mod, then reads a player's commands from standard input, one a line.
using SaveSlotNames.Example;

Host host = new Host(Path.Combine(AppContext.BaseDirectory, "SaveSlotNames.dll"));
Console.WriteLine(Host.Usage);
while (host.Run(Console.ReadLine() ?? "quit")) { }
