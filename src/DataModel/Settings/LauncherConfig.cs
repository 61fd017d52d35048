using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Shared.DataModel.Settings
{
    /// <summary>
    /// The launcher's JSON config: the game ("dos2", "bg3") and its executables by name, in the
    /// file's order.
    /// </summary>
    public class LauncherConfig
    {
        public string Game { get; set; }
        public Dictionary<string, string> Paths { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// A missing file gives an empty config, with no game and no paths.
        /// </summary>
        public static LauncherConfig LoadConfig(string path)
        {
            return File.Exists(path) ? JsonConvert.DeserializeObject<LauncherConfig>(File.ReadAllText(path)) : new LauncherConfig();
        }
    }
}
