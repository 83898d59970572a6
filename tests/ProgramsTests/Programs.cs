using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace ProgramsTests
{
    public class Programs
    {
        // Copies the program's build output to a temporary folder, sets the given "key=value"
        // settings in its .dll.config over the shipped ones, runs it as `dotnet program.dll args`
        // and answers what it printed.
        static string Run(string folder, string[] settings, params string[] args)
        {
            // Drops the four-character number prefix, so "001_dvrms2mpg" gives "dvrms2mpg", the
            // name of the program's .dll and .dll.config.
            string program = folder.Substring(4);
            string copy = Directory.CreateTempSubdirectory().FullName;
            // Swaps the tests/ProgramsTests segment of this test's own output path for the
            // program's folder, so this assumes each program builds to the same relative bin
            // layout.
            foreach (string file in Directory.GetFiles(AppContext.BaseDirectory.Replace(Path.Combine("tests", "ProgramsTests"), folder)))
                File.Copy(file, Path.Combine(copy, Path.GetFileName(file)));
            string configFile = Path.Combine(copy, program + ".dll.config");
            // With no settings the shipped .dll.config is copied unchanged and never parsed.
            if (settings.Length > 0)
            {
                XDocument config = XDocument.Load(configFile);
                XElement appSettings = config.Root.Element("appSettings");
                // Splitting at the first '=' only keeps later '=' characters in the value, and
                // "Command 2=" yields an empty value rather than a missing one.
                foreach (string[] setting in settings.Select(s => s.Split('=', 2)))
                {
                    // Existing entries with the same key are removed first, so each overridden key
                    // appears once with the new value.
                    appSettings.Elements().Where(add => (string)add.Attribute("key") == setting[0]).Remove();
                    appSettings.Add(new XElement("add", new XAttribute("key", setting[0]), new XAttribute("value", setting[1])));
                }
                config.Save(configFile);
            }
            ProcessStartInfo start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
            start.ArgumentList.Add(Path.Combine(copy, program + ".dll"));
            foreach (string arg in args)
                start.ArgumentList.Add(arg);
            using (Process process = Process.Start(start))
            {
                // Standard output is read to the end before waiting, so a program that fills the
                // pipe cannot block the wait; standard error is not redirected and is not
                // returned.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Directory.Delete(copy, true);
                return output;
            }
        }

        static string MakeFile(string dir, string name, int size)
        {
            string path = Path.Combine(dir, name);
            // Byte i holds i modulo 256, so a 1000-byte file repeats 0..255 and its contents are
            // not all zero.
            File.WriteAllBytes(path, Enumerable.Range(0, size).Select(i => (byte)i).ToArray());
            return path;
        }

        static string NewDir()
        {
            return Directory.CreateTempSubdirectory().FullName;
        }

        [Fact]
        public void Dvrms2mpgConvertsEachRecordingAndReportsAMissingOne()
        {
            // With no arguments the program must print its usage line.
            Assert.Contains("usage: dvrms2mpg.exe", Run("001_dvrms2mpg", new string[0]));

            string dir = NewDir();
            string a = MakeFile(dir, "a.dvr-ms", 1000), b = MakeFile(dir, "b.dvr-ms", 300);
            string missing = Path.Combine(dir, "missing.dvr-ms");
            // A folder in the output's place makes the graph end with an error event.
            string c = MakeFile(dir, "c.dvr-ms", 100);
            Directory.CreateDirectory(c + ".mpg");
            // The missing and failing recordings come before b, so the program must go on past
            // both.
            string output = Run("001_dvrms2mpg", new string[0], a, missing, c, b);

            Assert.Contains(missing + " not found", output);
            // Each converted output is expected at twice its input's size: 1000 bytes give 2000,
            // and 300 give 600.
            Assert.Equal(2000, new FileInfo(a + ".mpg").Length);
            Assert.Equal(600, new FileInfo(b + ".mpg").Length);
            Assert.DoesNotContain("Converted " + c, output);

            // A pin name that the muxer lacks stops the conversion before the output is touched.
            output = Run("001_dvrms2mpg", new[] { "Muxer Out=Output" }, a);
            Assert.DoesNotContain("Converted", output);
            // Still 2000 from the first run, which shows the failed run left the existing output
            // in place.
            Assert.Equal(2000, new FileInfo(a + ".mpg").Length);
        }

        [Fact]
        public void Dvrms2mpgbatchConvertsMatchingFilesAndKeepsOutputUnlessOverwrite()
        {
            string dir = NewDir();
            string a = MakeFile(dir, "a.dvr-ms", 100);
            MakeFile(dir, "b.txt", 100);
            File.WriteAllText(a + ".mpg", "old");
            string missing = Path.Combine(dir, "nothere");

            // Without "Overwrite?" the pre-existing a.dvr-ms.mpg keeps "old", and b.txt does not
            // match, so it gets no output.
            string output = Run("002_dvrms2mpgbatch", new string[0], dir, missing);
            Assert.Contains("Path " + missing + " is not found", output);
            Assert.Equal("old", File.ReadAllText(a + ".mpg"));
            Assert.False(File.Exists(Path.Combine(dir, "b.txt.mpg")));

            // The bad sink pin name stops conversion even with overwriting on, so the old output
            // survives.
            output = Run("002_dvrms2mpgbatch", new[] { "Overwrite?=true", "Sink In=Input" }, dir);
            Assert.DoesNotContain("Converted", output);
            Assert.Equal("old", File.ReadAllText(a + ".mpg"));

            Run("002_dvrms2mpgbatch", new[] { "Overwrite?=true" }, dir);
            // 100 input bytes give a 200-byte output, which replaces "old".
            Assert.Equal(200, new FileInfo(a + ".mpg").Length);
            Assert.False(File.Exists(Path.Combine(dir, "b.txt.mpg")));
        }

        [Fact]
        public void Dvrms2mpgbatchRunsCommandsInOrderUpToTheFirstEmptyOneThenRemovesTheMpegFile()
        {
            string dir = NewDir();
            string a = MakeFile(dir, "a.dvr-ms", 100);
            // b's conversion fails on the folder in its output's place, so no command runs on it.
            string b = MakeFile(dir, "b.dvr-ms", 100);
            Directory.CreateDirectory(b + ".mpg");
            // Command 1 copies what command 0 made; command 3 comes after the empty command 2.
            string output = Run("002_dvrms2mpgbatch", new[]
            {
                "Run Commands?=true", "Remove MPEG File?=true",
                "Command 0=cp", "Args Pattern 0=\"{1}\" \"{0}.0\"",
                "Command 1=cp", "Args Pattern 1=\"{0}.0\" \"{0}.1\"",
                "Command 2=", "Command 3=cp", "Args Pattern 3=\"{0}\" \"{0}.3\"",
            }, dir);

            Assert.DoesNotContain("cp \"" + b, output);
            // a.dvr-ms.1 holds 200 bytes, the MPEG file's size, so {0} stands for the recording's
            // path and {1} for the MPEG file.
            Assert.Equal(200, new FileInfo(a + ".1").Length);
            // Command 3 follows the empty command 2, so its copy must not exist.
            Assert.False(File.Exists(a + ".3"));
            // "Remove MPEG File?" deletes the .mpg once the commands have run.
            Assert.False(File.Exists(a + ".mpg"));
        }

        [Fact]
        public void ListfiltersPrintsTheFiltersOfTheFourCategoriesWithTheirPins()
        {
            // The stand-in's broken registration, without a property bag, comes before "MPEG Muxer".
            string output = Run("003_listfilters", new string[0]);

            // Each Contains checks one filter's block on its own, so neither the order of filters
            // nor the broken registration's output is asserted.
            Assert.Contains("Filter: \"Decrypt/Tag\"\n  Pin Input: \"In(Enc/Tag)\"\n  Pin Output: \"Out\"\n", output);
            Assert.Contains("Filter: \"File Writer\"\n  Pin Input: \"In\"\n", output);
            Assert.Contains("Filter: \"Audio Encoder\"", output);
            Assert.Contains("Filter: \"Video Encoder\"", output);
        }

        [Fact]
        public void RecompressaviRunsTheCommandOnEachSourceFile()
        {
            string dir = NewDir();
            string a = MakeFile(dir, "a.avi", 10), b = MakeFile(dir, "b.avi", 20);
            MakeFile(dir, "c.txt", 30);

            // Here {0} is the source and {1} the .mp4 beside it, so cp gives byte-identical .mp4
            // files.
            string output = Run("004_recompressavi", new[] { "Command=cp", "Args Pattern=\"{0}\" \"{1}\"" }, dir);

            // Only the two .avi files get a command line; c.txt is skipped.
            Assert.Equal(2, output.Split('\n').Count(line => line.StartsWith("cp ")));
            Assert.Equal(File.ReadAllBytes(a), File.ReadAllBytes(Path.Combine(dir, "a.mp4")));
            Assert.Equal(File.ReadAllBytes(b), File.ReadAllBytes(Path.Combine(dir, "b.mp4")));
        }

        [Fact]
        public void RenameMovesMatchingFilesToThePatternsName()
        {
            string dir = NewDir();
            MakeFile(dir, "show.dvr-ms.mpg", 10);
            MakeFile(dir, "other.txt", 10);

            Run("005_rename", new string[0], dir);

            // Sorting the names makes the check independent of the order GetFiles returns them in;
            // "show.dvr-ms.mpg" must become "show.mpg".
            Assert.Equal(new[] { "other.txt", "show.mpg" }, Directory.GetFiles(dir).Select(Path.GetFileName).Order());
        }
    }
}
