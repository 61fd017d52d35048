using System.Diagnostics;

namespace Shared.Helpers
{
    public static class FileHelper
    {
        /// <summary>
        /// The file version from the executable's version resource, as "major.minor.build.private".
        /// A missing file throws.
        /// </summary>
        public static string GetExeVersionString(string path)
        {
            var info = FileVersionInfo.GetVersionInfo(path);
            return $"{info.FileMajorPart}.{info.FileMinorPart}.{info.FileBuildPart}.{info.FilePrivatePart}";
        }
    }
}
