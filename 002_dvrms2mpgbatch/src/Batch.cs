/*
 * Converts recorded DVR-MS files to MPEG and can run follow-up programs on each result, with every
 * choice taken from appSettings. Run sends a directory to RunDir, which expands it by the
 * configured pattern, or sends a single file straight to RunFile. RunFile hands each file to the
 * shared Converter and then to the numbered commands. Settings are looked up again on every
 * property access and are never cached.
 */
using System;
using System.Text;

using System.IO;
using System.Configuration;

namespace dvrms2mpgbatch {
	public class Batch {

		private Converter converter = new Converter();

		public void Run(string pathName) {
			if (Directory.Exists(pathName)) {
				RunDir(pathName);
			} else if (File.Exists(pathName)) {
				RunFile(pathName);
			} else {
				Console.WriteLine("Path {0} is not found", pathName);
			}
		}
		public void RunDir(string dirName) {
			string[] filePaths = Directory.GetFiles(dirName, DvrMsPattern);
			foreach (string filePath in filePaths) {
				RunFile(filePath);
			}
		}

		/// <summary>
		/// The output path is the input path with the converter's extension appended, so a.dvr-ms
		/// with ".mpg" gives a.dvr-ms.mpg. An existing output skips the file unless overwriting is
		/// on. Exceptions inside the try are printed and swallowed, so one bad file does not stop
		/// the batch.
		/// </summary>
		public void RunFile(string dvrmsFile) {
			Console.WriteLine();
			if (!IsOverwrite) {
				if (File.Exists(dvrmsFile + converter.Ext)) {
					Console.WriteLine(
						"at {0}, mpeg file exists, not overwrite",
						dvrmsFile);
					return;
				}
			}
			try {
				string mpgFile = converter.Convert(dvrmsFile);
				if (mpgFile == null)
					return;
				if (!IsRunCommands)
					return;
				// Runs Command 0, Command 1 and so on until the first missing or empty one. The
				// MPEG file is deleted only after all of them have finished.
				for (int index = 0; ; index++) {
					if (!RunCommand(index, dvrmsFile, mpgFile)) {
						break;
					}
				}
				if (IsRemoveMpgFile)
					File.Delete(mpgFile);
			} catch (Exception e) {
				Console.WriteLine(e);
			}
		}

		private string DvrMsPattern {
			get { return Config("DVRMS File Pattern"); }
		}
		private bool IsRemoveMpgFile {
			get { return bool.Parse(Config("Remove MPEG File?")); }
		}

		/// <summary>
		/// bool.Parse throws on a missing or non-boolean value; this one is read before RunFile's
		/// try block, so that exception ends the program.
		/// </summary>
		private bool IsOverwrite {
			get { return bool.Parse(Config("Overwrite?")); }
		}
		private bool IsRunCommands {
			get { return bool.Parse(Config("Run Commands?")); }
		}

		private bool RunCommand(int index, string dvrms, string mpg) {
			string command = Config(string.Format("Command {0}", index));
			if (command == null || command.Equals(""))
				return false;
			string argsPattern = Config(string.Format("Args Pattern {0}", index));
			// {0} is filled with the DVR-MS path and {1} with the MPEG path, so "{1} x" becomes
			// "a.mpg x".
			string args = string.Format(argsPattern, dvrms, mpg);
			Console.WriteLine("{0} {1}", command, args);
			System.Diagnostics.Process proc = System.Diagnostics.Process.Start(command, args);
			// Waiting keeps the commands strictly one after another and keeps the MPEG file in
			// place while they run.
			proc.WaitForExit();
			proc.Close();
			return true;
		}

		private string Config(string name) {
			return ConfigurationManager.AppSettings[name];
		}
	}
}
