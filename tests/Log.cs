using System;
using System.IO;
using Xunit;

// The tests share the current folder, standard error and SDL, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Shared.Tests
{
    internal static class Log
    {
        /// <summary>
        /// Runs the action and returns what it wrote to standard error.
        /// </summary>
        public static string Capture(Action action)
        {
            var old = Console.Error;
            var writer = new StringWriter();
            Console.SetError(writer);
            try
            {
                action();
            }
            finally
            {
                Console.SetError(old);
            }
            return writer.ToString();
        }
    }
}
