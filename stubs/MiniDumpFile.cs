// Stand-in for the Windows-only minidump reader that the library was written against: it reads the
// minidump format itself, but only the module list, with each module's name and file version.
using System.IO;
using System.Text;

namespace DbgHelper
{
    public class MiniDumpModule
    {
        public string FileName { get; set; }
        public string FileVersion { get; set; }
    }

    public class MiniDumpFile
    {
        private const uint Signature = 0x504D444D; // "MDMP"
        private const uint ModuleListStream = 4;
        private const int ModuleSize = 108;

        private readonly string m_Path;

        private MiniDumpFile(string path)
        {
            m_Path = path;
        }

        /// <summary>
        /// Returns null for a file that isn't a minidump.
        /// </summary>
        public static MiniDumpFile OpenExisting(string path)
        {
            using var reader = new BinaryReader(File.OpenRead(path));
            return reader.BaseStream.Length >= 32 && reader.ReadUInt32() == Signature ? new MiniDumpFile(path) : null;
        }

        public MiniDumpModule[] ReadModuleList()
        {
            using var reader = new BinaryReader(File.OpenRead(m_Path), Encoding.Unicode);
            reader.BaseStream.Position = 8;
            uint streamCount = reader.ReadUInt32();
            reader.BaseStream.Position = reader.ReadUInt32();

            // Each directory entry: stream type, data size, RVA.
            for (uint i = 0; i < streamCount; i++)
            {
                uint type = reader.ReadUInt32();
                reader.ReadUInt32();
                uint rva = reader.ReadUInt32();
                if (type == ModuleListStream)
                    return ReadModules(reader, rva);
            }
            return new MiniDumpModule[0];
        }

        private static MiniDumpModule[] ReadModules(BinaryReader reader, uint rva)
        {
            reader.BaseStream.Position = rva;
            var modules = new MiniDumpModule[reader.ReadUInt32()];
            for (int i = 0; i < modules.Length; i++)
            {
                // MINIDUMP_MODULE: ModuleNameRva at 20, then VS_FIXEDFILEINFO at 24, whose
                // dwFileVersionMS and dwFileVersionLS are at 32 and 36.
                reader.BaseStream.Position = rva + 4 + i * ModuleSize + 20;
                uint nameRva = reader.ReadUInt32();
                reader.BaseStream.Position += 8;
                uint versionMS = reader.ReadUInt32();
                uint versionLS = reader.ReadUInt32();

                // MINIDUMP_STRING: its length in bytes, then UTF-16.
                reader.BaseStream.Position = nameRva;
                int nameLength = reader.ReadInt32();
                modules[i] = new MiniDumpModule
                {
                    FileName = new string(reader.ReadChars(nameLength / 2)),
                    FileVersion = $"{versionMS >> 16}.{versionMS & 0xFFFF}.{versionLS >> 16}.{versionLS & 0xFFFF}"
                };
            }
            return modules;
        }
    }
}
