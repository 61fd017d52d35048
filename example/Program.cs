/*
 * Command-line driver for the shared library. The first argument picks one job: print the game
 * version, print the game version found in a crash dump, download a file and report its size, or
 * echo gamepad events. Finished jobs return 0. A failed SDL start returns 1. An unknown command or
 * a wrong argument count prints usage and returns 2.
 */
using System;
using System.IO;
using Shared.DataModel.Settings;
using Shared.Gamepad;
using Shared.Helpers;
using Shared.Helpers.SDL2;
using Stubs;

namespace Example
{
    /// <summary>
    /// Plays the library's caller, one job a command. launcher.cfg is read from the current folder.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // With no arguments this switches on an empty string, which no case matches, so the
            // call falls through to usage.
            switch (args.Length > 0 ? args[0] : "")
            {
                case "version":
                    // A new Preferences has DefaultEdition Classic, the enum's zero value, unless
                    // an edition name follows.
                    var prefs = new Preferences();
                    if (args.Length > 1)
                        prefs.DefaultEdition = (eEdition)Enum.Parse(typeof(eEdition), args[1], true);
                    Console.WriteLine(VersionHelpers.GetGameVersion(prefs));
                    return 0;

                // The when guards send a wrong argument count to usage instead of indexing past
                // the end of args.
                case "dump" when args.Length == 2:
                    Console.WriteLine(VersionHelpers.GetDumpVersion(args[1]));
                    return 0;

                case "download" when args.Length == 3:
                    WebHelpers.DownloadFile(args[1], args[2]);
                    // The file is checked after the call, so a download that leaves no file prints
                    // "not there" instead of a size.
                    Console.WriteLine(File.Exists(args[2]) ? $"{args[2]}: {new FileInfo(args[2]).Length} bytes" : $"{args[2]}: not there");
                    return 0;

                case "gamepad":
                    // args[0] is "gamepad" here, so any index above 0 means the flag appears
                    // somewhere after the command word.
                    return Gamepad(Array.IndexOf(args, "--virtual-pad") > 0);
            }

            Console.Error.WriteLine("Usage: Example.exe version [classic|definitive] | dump <file> | download <url> <file> | gamepad [--virtual-pad]");
            return 2;
        }

        /// <summary>
        /// Pumps SDL's events after each line of standard input; with a real pad, press, then Enter.
        /// </summary>
        private static int Gamepad(bool virtualPad)
        {
            // Returning 1 here tells an SDL start-up failure apart from the usage error's 2.
            if (!SDL2Helper.Initialize())
                return 1;

            // These handlers are attached before the first pump, so a controller that SDL reports
            // during that pump already gets its button and stick handlers.
            SDL2Helper.Controllers.OnAdded += controller =>
            {
                Console.WriteLine($"Controller {controller.Id} added");
                controller.OnButtonDown += (c, e) => Console.WriteLine($"{e.Button} down");
                controller.OnButtonUp += (c, e) => Console.WriteLine($"{e.Button} up");
                controller.OnNudged += (c, e) => Console.WriteLine($"{e.Stick} stick nudged {e.Direction}");
            };
            SDL2Helper.Controllers.OnRemoved += controller => Console.WriteLine($"Controller {controller.Id} removed");

            VirtualPad pad = null;
            if (virtualPad)
            {
                pad = new VirtualPad();
                // Opens the controller before the first line, so that no input is lost.
                SDL2Helper.DoMessageLoop();
            }

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // Lines go to the pad only in virtual mode. With a real pad, any line, even an
                // empty one, just triggers the pump below.
                if (pad != null && !pad.Send(line))
                    Console.Error.WriteLine($"Not understood: {line}");
                // Pumping after each line is what turns a state change into the events printed by
                // the handlers above.
                SDL2Helper.DoMessageLoop();
            }

            // This is reached when standard input ends.
            SDL2Helper.Shutdown();
            return 0;
        }
    }
}
