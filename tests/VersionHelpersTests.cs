/*
 * Checks VersionHelpers against real files in a temporary folder. GetGameVersion picks an
 * executable from launcher.cfg by game and edition. GetDumpVersion reads the game's module version
 * from a minidump that WriteDump builds byte by byte. Each test object creates a fresh folder,
 * makes it the current directory because launcher.cfg is read from there, and restores the old
 * directory and deletes the folder in Dispose.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Shared.DataModel.Settings;
using Shared.Helpers;
using Xunit;

namespace Shared.Tests
{
    /// <summary>
    /// Runs in a folder of its own, where each test writes launcher.cfg.
    /// </summary>
    public class VersionHelpersTests : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor changes folders, so this holds the folder
        /// that Dispose returns to.
        /// </summary>
        private readonly string m_OldFolder = Environment.CurrentDirectory;
        private readonly string m_Folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public VersionHelpersTests()
        {
            Directory.CreateDirectory(m_Folder);
            Environment.CurrentDirectory = m_Folder;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = m_OldFolder;
            // The delete is recursive, removing the config, copied executables and dump that the
            // test wrote.
            Directory.Delete(m_Folder, true);
        }

        private static void WriteConfig(string game)
        {
            // The config always names both executables, classic.exe first and then definitive.exe.
            // Only Game changes.
            File.WriteAllText("launcher.cfg", "{ \"Game\": \"" + game + "\", \"Paths\": { \"classic\": \"classic.exe\", \"definitive\": \"definitive.exe\" } }");
        }

        [Theory]
        [InlineData("dos2", eEdition.Classic, "1.2.3.4")]
        [InlineData("dos2", eEdition.Definitive, "1.0.0.0")]
        [InlineData("bg3", eEdition.Definitive, "1.2.3.4")]
        public void GetGameVersion_ReadsTheEditionsExecutable_OrTheFirstForOtherGames(string game, eEdition edition, string expected)
        {
            WriteConfig(game);
            // Executables of known versions: the tests (FileVersion 1.2.3.4) and the library (1.0.0.0).
            File.Copy(typeof(VersionHelpersTests).Assembly.Location, "classic.exe");
            File.Copy(typeof(VersionHelpers).Assembly.Location, "definitive.exe");

            Assert.Equal(expected, VersionHelpers.GetGameVersion(new Preferences { DefaultEdition = edition }));
        }

        [Fact]
        public void GetGameVersion_MissingExecutable_GivesTheFallbackAndLogsAnError()
        {
            WriteConfig("dos2");
            string version = null;

            // Nothing is copied, so the executable is missing. Default Preferences means the
            // Classic edition.
            string log = Log.Capture(() => version = VersionHelpers.GetGameVersion(new Preferences()));

            Assert.Equal("1.0.0.1", version);
            Assert.Contains("[Error]", log);
        }

        /// <summary>
        /// Writes a minidump with one stream, the module list, and each module's name after it.
        /// </summary>
        private static void WriteDump(string path, params (string Name, string Version)[] modules)
        {
            // The module list starts at 44: a 32-byte header plus one 12-byte directory entry. 108
            // bytes is one MINIDUMP_MODULE, the same size the reader uses.
            const int ModuleList = 44, ModuleSize = 108;
            using var writer = new BinaryWriter(File.Create(path));
            // Signature "MDMP", version, one stream, its directory at 32; checksum, time stamp, flags.
            writer.Write(0x504D444D);
            writer.Write(0xA793);
            writer.Write(1);
            writer.Write(32);
            // 16 zero bytes cover the checksum, time stamp and 8-byte flags, bringing the
            // directory to offset 32.
            writer.Write(new byte[16]);
            // The single directory entry: stream type 4 (module list), a data size of the count
            // plus all records, and its RVA of 44.
            writer.Write(4);
            writer.Write(4 + modules.Length * ModuleSize);
            writer.Write(ModuleList);

            writer.Write(modules.Length);
            // Names follow all the module records. For example, three modules put the first name
            // at 44 + 4 + 3*108 = 372.
            int nameRva = ModuleList + 4 + modules.Length * ModuleSize;
            foreach (var (name, version) in modules)
            {
                int[] parts = version.Split('.').Select(int.Parse).ToArray();
                // 20 bytes reach ModuleNameRva. The 8 bytes after it skip VS_FIXEDFILEINFO's
                // signature and struct version to reach the file version at offset 32.
                writer.Write(new byte[20]);
                writer.Write(nameRva);
                writer.Write(new byte[8]);
                writer.Write(parts[0] << 16 | parts[1]);
                writer.Write(parts[2] << 16 | parts[3]);
                // Pads the record to 108 bytes, since 40 were written above (20 + 4 + 8 + 4 + 4).
                writer.Write(new byte[ModuleSize - 40]);
                // Each name takes a 4-byte length plus 2 bytes per UTF-16 character.
                nameRva += 4 + name.Length * 2;
            }
            foreach (var (name, _) in modules)
            {
                // The length is in bytes, as MINIDUMP_STRING stores it, followed by the UTF-16
                // characters with no terminator.
                writer.Write(name.Length * 2);
                writer.Write(Encoding.Unicode.GetBytes(name));
            }
        }

        [Theory]
        [InlineData("bg3", "4.1.1.3721500")]
        [InlineData("dos2", "3.6.117.3735")]
        public void GetDumpVersion_ReadsTheGamesModule(string game, string expected)
        {
            WriteConfig(game);
            WriteDump("crash.dmp", (@"C:\Windows\ntdll.dll", "10.0.19041.1"), (@"C:\Game\bg3_dx11.exe", "4.37.21.500"), (@"C:\Game\EoCApp.exe", "3.6.117.3735"));

            Assert.Equal(expected, VersionHelpers.GetDumpVersion("crash.dmp"));
        }

        [Fact]
        public void GetDumpVersion_NoGameModuleOrNotADump_GivesEmpty()
        {
            WriteConfig("bg3");
            WriteDump("crash.dmp", (@"C:\Game\EoCApp.exe", "3.6.117.3735"));

            // Both cases should give an empty string: bg3 with only the module that the dos2 case
            // reads, and a JSON file that is not a minidump at all.
            Assert.Equal("", VersionHelpers.GetDumpVersion("crash.dmp"));
            Assert.Equal("", VersionHelpers.GetDumpVersion("launcher.cfg"));
        }
    }
}
