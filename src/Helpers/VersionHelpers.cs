/*
 * Both methods reload launcher.cfg on every call and branch on its Game value to produce a version
 * string. GetGameVersion reads the file version of an executable path taken from the config's
 * Paths, while GetDumpVersion opens a minidump, finds the game module by file name and returns its
 * version, reformatted for "bg3". Errors are logged, not thrown; the first method then returns a
 * fixed version and the second an empty string.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using DbgHelper;
using Shared.DataModel.Settings;

namespace Shared.Helpers
{
    public class VersionHelpers
    {
        public static string GetGameVersion(Preferences prefs)
        {
            var config = LauncherConfig.LoadConfig("launcher.cfg");
            try
            {
                if (config.Game == "dos2")
                {
                    string ver;
                    switch (prefs.DefaultEdition)
                    {
                        case eEdition.Definitive:
                            ver = FileHelper.GetExeVersionString(config.Paths["definitive"]);
                            break;
                        case eEdition.Classic:
                            ver = FileHelper.GetExeVersionString(config.Paths["classic"]);
                            break;
                        // Any other edition uses the "definitive" path, the same as Definitive.
                        default:
                            ver = FileHelper.GetExeVersionString(config.Paths["definitive"]);
                            break;
                    }
                    return ver;
                }
                else
                {
                    // An empty Paths makes First throw, which ends in the fixed fallback below.
                    var pair = config.Paths.First();
                    return FileHelper.GetExeVersionString(pair.Value);
                }
            }
            catch (Exception e)
            {
                LogHelper.Write(ELogLevel.Error, "Unable to get the version of the exe: {0}", e.ToString());
                return "1.0.0.1";
            }
        }

        public static string GetDumpVersion(string dumpPath)
        {
            var config = LauncherConfig.LoadConfig("launcher.cfg");

            try
            {
                // The pattern is unanchored, and every game other than "bg3" uses the EoCApp
                // pattern.
                var exeRegexString = @"bg3.*\.exe";
                if (config.Game != "bg3")
                {
                    exeRegexString = @"EoCApp.*\.exe";
                }

                Regex exeRegex = new Regex(exeRegexString, RegexOptions.Compiled);

                MiniDumpFile dump = MiniDumpFile.OpenExisting(dumpPath);

                if (dump == null)
                {
                    return string.Empty;
                }

                var moduleList = dump.ReadModuleList();
                // The first matching module in list order wins.
                var gameModule = moduleList.FirstOrDefault(e => exeRegex.IsMatch(e.FileName));

                if (gameModule == null)
                {
                    return string.Empty;
                }

                switch (config.Game)
                {
                    case "bg3":
                        Regex r = new Regex(@"4\.([0-9]+)\.([0-9]+)\.([0-9]+)", RegexOptions.Compiled);
                        // With no match, all three groups are empty and padding turns them into
                        // zeros, giving "4.1.1.0000000".
                        var m = r.Match(gameModule.FileVersion);

                        string[] parts = new string[] { m.Groups[1].Value, m.Groups[2].Value, m.Groups[3].Value };

                        // The ref parameter lets padding rewrite the array elements in place.
                        void pad(ref string str, int count)
                        {
                            while (str.Length < count)
                                str = "0" + str;
                        }

                        pad(ref parts[0], 2);
                        pad(ref parts[1], 2);
                        pad(ref parts[2], 3);

                        return "4.1.1." + parts[0] + parts[1] + parts[2];

                    default:
                        return gameModule.FileVersion;
                }

            }
            catch (Exception e)
            {
                LogHelper.Write(ELogLevel.Error, "Unable to get the version from the dump: {0}", e.ToString());
            }

            // Reached only after a caught exception.
            return string.Empty;
        }
    }
}
