/*
 * Command-line entry point: prints every app setting, then converts each argument in turn with one
 * shared Converter.
 */
using System;
using System.Text;
using System.Configuration;
using DirectShowLib;

namespace dvrms2mpg
{
    class Program
    {
        static void Main(string[] args)
        {
            // With no arguments the usage line is printed, but execution continues and the loop
            // below does nothing.
            if (args.Length == 0)
            {
                Console.WriteLine("usage: dvrms2mpg.exe dvrms1 dvrms2 ...");
                
            }

            foreach (string key in ConfigurationManager.AppSettings)
            {
                string value = ConfigurationManager.AppSettings[key];
                Console.WriteLine("{0}: {1}", key, value);
            }
            Console.WriteLine();

            Converter conv = new Converter();
            foreach (string dvrmsFileName in args)
            {
                // Each file is isolated, so an exception is printed and the remaining files still
                // run; the returned name is ignored.
                try
                {
                    conv.Convert(dvrmsFileName);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }
            }
        }
    }
}
