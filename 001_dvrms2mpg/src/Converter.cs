/*
 * Converts DVR-MS recordings to MPEG files by building a DirectShow graph for each input file.
 * Convert adds a source filter, two Decrypt/Tag filters, and a muxer and file writer chosen by app
 * settings, then wires them through Connect. It then runs the graph and blocks until the graph
 * stops. Filters are looked up by friendly name through one FilterManager shared by every call.
 */
using System;
using DirectShowLib;
using System.IO;
using System.Threading;
using System.Configuration;

namespace dvrms2mpg
{
    public class Converter
    {
        /// <summary>
        /// Built once per Converter, so the filter enumeration happens once for all the files
        /// converted.
        /// </summary>
        FilterManager filters = new FilterManager();

        public string Ext { get { return ".mpg"; } }
        public string Convert(string dvrmsFileName)
        {
            if (!File.Exists(dvrmsFileName))
            {
                Console.WriteLine(dvrmsFileName + " not found");
                return null;
            }

            Console.WriteLine("build graph");
            // The extension is appended, not substituted: show.dvr-ms becomes show.dvr-ms.mpg,
            // next to the input.
            string outFileName = dvrmsFileName + Ext;

            IGraphBuilder graph;
            graph = new FilterGraph() as IGraphBuilder;

            IBaseFilter source;
            graph.AddSourceFilter(dvrmsFileName, dvrmsFileName, out source);

            IBaseFilter decrypt1 = filters.Get("Decrypt/Tag");
            graph.AddFilter(decrypt1, "Decrypt/Tag_1");

            IBaseFilter decrypt3 = filters.Get("Decrypt/Tag");
            graph.AddFilter(decrypt3, "Decrypt/Tag_3");

            IBaseFilter muxer = filters.Get(Config("Muxer"));
            graph.AddFilter(muxer, "MPEG Muxer");

            IBaseFilter sink = filters.Get(Config("Sink"));
            (sink as IFileSinkFilter).SetFileName(outFileName, null);
            graph.AddFilter(sink, "MPEG Writer");

            // Stream pin 1 feeds the muxer's audio input and pin 3 its video input, each through
            // its own decrypt filter; muxer and sink pin names come from settings, like the
            // filters themselves.
            Connect(graph, source, "DVR Out - 1", decrypt1, "In(Enc/Tag)");
            Connect(graph, source, "DVR Out - 3", decrypt3, "In(Enc/Tag)");
            Connect(graph, decrypt1, "Out", muxer, Config("Muxer Audio In"));
            Connect(graph, decrypt3, "Out", muxer, Config("Muxer Video In"));
            Connect(graph, muxer, Config("Muxer Out"), sink, Config("Sink In"));

            Console.WriteLine("Converting to " + outFileName);

            (graph as IMediaControl).Run();

            // The wait has no timeout; any event code other than Complete counts as failure and
            // yields null.
            EventCode eventCode;
            (graph as IMediaEvent).WaitForCompletion(Timeout.Infinite, out eventCode);

            if (eventCode != EventCode.Complete)
            {
                Console.WriteLine("Failed to convert " + outFileName + ": " + eventCode);
                return null;
            }
            Console.WriteLine("Converted " + outFileName);
            return outFileName;

        }

        private string Config(string name)
        {
            return ConfigurationManager.AppSettings[name];
        }

        private void Connect(IGraphBuilder graph, IBaseFilter srcFilter, string outPinName, IBaseFilter destFilter, string inPinName)
        {
            // A missing pin or a failed connection throws, so the file is not converted.
            IPin outPin;
            DsError.ThrowExceptionForHR(srcFilter.FindPin(outPinName, out outPin));

            IPin inPin;
            DsError.ThrowExceptionForHR(destFilter.FindPin(inPinName, out inPin));

            DsError.ThrowExceptionForHR(graph.ConnectDirect(outPin, inPin, null));
        }
    }
}
