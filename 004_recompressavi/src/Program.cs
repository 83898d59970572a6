/*
 * Runs a configured external command on every file matching a configured pattern in each directory
 * named on the command line, one process at a time.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Configuration;

namespace recompressavi
{
    class Program
    {
        static void Main(string[] dirNames)
        {
            var command = Config("Command");
            var argsPattern = Config("Args Pattern");

            Console.WriteLine("command: {0}", command);
            Console.WriteLine("argsPattern: {0}", argsPattern);

            var basePathRe = new Regex(Config("Base Path Regex"));

            foreach (var dirName in dirNames)
            {
                var sourceFiles = Directory.GetFiles(dirName, Config("Source Pattern"));

                foreach (var sourceFile in sourceFiles)
                {
                    Console.WriteLine();
                    // If the regex does not match, group 1 is empty, so the destination name is
                    // built from an empty base path.
                    var m = basePathRe.Match(sourceFile);
                    var basePath = m.Groups[1].Value;
                    // Dest Pattern takes the base path as {0}, and Args Pattern takes the source
                    // as {0} and the destination as {1}.
                    var destFile = String.Format(Config("Dest Pattern"), basePath);
                    var args = String.Format(argsPattern, sourceFile, destFile);

                    Console.WriteLine("{0} {1}", command, args);

                    var p = Process.Start(command, args);
                    p.WaitForExit();
                    p.Close();
                }
            }
        }
        /// <summary>
        /// Returns null when the key is absent from appSettings.
        /// </summary>
        static string Config(string key)
        {
            return ConfigurationManager.AppSettings[key];
        }
    }
}
