using System;
using System.IO;
using Example;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Brings the game up once for every test, as the example does, from a copy of the plug-in's
    /// build output that holds the tests' own config and custom textures, and keeps what it prints.
    /// Harmony's patches and the plug-in's statics live once per process.
    /// </summary>
    public sealed class GameFixture : IDisposable
    {
        public const string Config = """
            enable console
            zoom false:1/10
            character imp height:0.2/3 width:0.4/2.5 voice:0.8/1.2
            character poon chest:0/2 muzzle:0.1/0.9
            bone breast damping:0.2 elasticity:0.05 stiffness:0.3 inert:0.4
            bone tail damping:0.6
            """;

        public static readonly string PluginFolder = Path.Combine(Path.GetTempPath(), "AppearancePlusTests" + Environment.ProcessId);
        private readonly StringWriter _output = new();

        public GameFixture()
        {
            Copy(Game.DefaultPluginFolder, PluginFolder);
            File.WriteAllText(ConfigPath, Config);
            Directory.CreateDirectory(Path.Combine(TexturesPath, "IgnoredFiles"));
            foreach (var name in new[] { "impHead", "npcAngela", "slimeSkin", "slimeHurt", "unknownTexture", "IgnoredFiles/impBody" })
                File.WriteAllBytes(Path.Combine(TexturesPath, name + ".png"), Png(8, 4));
            File.WriteAllText(Path.Combine(TexturesPath, "broken.png"), "not an image");
            Console.SetOut(_output);
            Game.Start(PluginFolder);
        }

        public void Dispose() => Directory.Delete(PluginFolder, true);

        public static string ConfigPath => Path.Combine(PluginFolder, "AppearancePlus_Config.txt");

        public static string TexturesPath => Path.Combine(PluginFolder, "CustomTextures");

        /// <summary>Everything printed since the game started.</summary>
        public string Output => _output.ToString();

        /// <summary>What the game prints while the action runs.</summary>
        public string Run(Action action)
        {
            int start = _output.GetStringBuilder().Length;
            action();
            return _output.ToString()[start..];
        }

        public string Type(string line) => Run(() => Game.Type(line));

        /// <summary>Writes a config and reloads it as a player does.</summary>
        public string Reload(string config, string command = "/reload config")
        {
            File.WriteAllText(ConfigPath, config);
            return Type(command);
        }

        /// <summary>Puts the tests' own config back and reads it again.</summary>
        public static void RestoreConfig()
        {
            File.WriteAllText(ConfigPath, Config);
            AppearancePlus.Configuration.LoadValues();
        }

        /// <summary>A PNG's signature and IHDR chunk, which is all the engine's stand-in reads.</summary>
        public static byte[] Png(int width, int height) =>
            [137, 80, 78, 71, 13, 10, 26, 10, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R', 0, 0, 0, (byte)width, 0, 0, 0, (byte)height, 8, 6, 0, 0, 0];

        private static void Copy(string from, string to)
        {
            foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(to, Path.GetRelativePath(from, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
            }
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }
}
