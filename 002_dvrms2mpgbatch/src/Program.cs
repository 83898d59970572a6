/*
 * Prints usage when no paths are given, echoes every appSettings entry, then runs one shared Batch
 * over each argument in order.
 */
using System;

namespace dvrms2mpgbatch {
	class Program {
		static void Main(string[] args) {

			if (args.Length == 0) {
				Console.WriteLine("usage: dvrms2mpgbatch.exe dir1 dir2");
				Console.WriteLine();
			}

			foreach (string name in System.Configuration.ConfigurationManager.AppSettings) {
				string value = System.Configuration.ConfigurationManager.AppSettings[name];
				Console.WriteLine("{0}: {1}", name, value);
			}
			Console.WriteLine();
			Batch batch = new Batch();
			foreach (string pathName in args) {
				batch.Run(pathName);
			}
		}
	}
}
