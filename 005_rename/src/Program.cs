/*
 * Renames files in each directory named on the command line, moving every file whose path matches
 * a regex from app settings to a name built by filling a format pattern, also from app settings,
 * with that match's groups.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Configuration;


namespace rename
{
    class Program
    {
        static void Main(string[] dirNames)
        {
            var regex = new Regex(Config("File Name Regex"));
            var pattern = Config("Rename Pattern");
            foreach (var dirName in dirNames)
            {
                foreach (var file in Directory.GetFiles(dirName))
                {
                    // The regex is tried against the full path that GetFiles returns, not just the
                    // file name.
                    var match = regex.Match(file);
                    if (match.Success)
                    {
                        // Group 0 is the whole match, so the pattern's {0} is the entire matched
                        // text and {1} onward are the capture groups.
                        var args = new List<string>();
                        foreach (Group group in match.Groups)
                        {
                            args.Add(group.Value);
                        }


                        var target = String.Format(pattern, args.ToArray());

                        Console.WriteLine("file move {0} to {1}", file, target);
                        // A relative target resolves against the current working directory.
                        File.Move(file, target);
                    }
                }
            }
        }

        private static string Config(string key)
        {
            return ConfigurationManager.AppSettings[key];
        }
    }
}
