/*
 * Builds a DirectShow graph that reads a DVR-MS file and passes source pins 1 and 3 through
 * separate Decrypt/Tag filters. These feed a configured multiplexer, whose output goes to a
 * configured file sink. Filters are found by friendly name through FilterManager. Every COM object
 * obtained is recorded in one list so it can be released once conversion ends. Convert returns the
 * output path on success, and null when the source is missing or the graph ends with any event
 * other than completion.
 */
using System;
using System.Collections.Generic;

using DirectShowLib;
using System.IO;
using System.Threading;
using System.Configuration;
using System.Runtime.InteropServices;

namespace dvrms2mpgbatch {
	public class Converter {

		public string Ext {
			get { return Config("MPEG Ext"); }
		}

		private FilterManager filters = new FilterManager();

		public string Convert(string dvrmsFileName) {

			if (!File.Exists(dvrmsFileName)) {
				Console.WriteLine(dvrmsFileName + " not found");
				return null;
			}

			Console.WriteLine("build graph");
			string mpegFileName = dvrmsFileName + Ext;
			// Each object is added right after it is obtained, so the finally block releases
			// everything created before a failure.
			List<object> coms = new List<object>();
			try {
				IGraphBuilder graph = new FilterGraph() as IGraphBuilder;
				coms.Add(graph);
				IBaseFilter dvrmsSrcFl;
				graph.AddSourceFilter(dvrmsFileName, dvrmsFileName, out dvrmsSrcFl);
				coms.Add(dvrmsSrcFl);
				// Two separate Decrypt/Tag instances are requested because each one carries a
				// single stream.
				IBaseFilter decrypt1Fl = filters.Get("Decrypt/Tag");
				graph.AddFilter(decrypt1Fl, "Decrypt/Tag_1");
				coms.Add(decrypt1Fl);
				IBaseFilter decrypt3Fl = filters.Get("Decrypt/Tag");
				graph.AddFilter(decrypt3Fl, "Decrypt/Tag_3");
				coms.Add(decrypt3Fl);
				IBaseFilter muxFl = filters.Get(Config("Muxer"));
				graph.AddFilter(muxFl, "MPEG Muxer");
				coms.Add(muxFl);
				IBaseFilter writerFl = filters.Get(Config("Sink"));
				(writerFl as IFileSinkFilter).SetFileName(mpegFileName, null);
				graph.AddFilter(writerFl, "MPEG Writer");
				coms.Add(writerFl);

				Connect(coms, graph, dvrmsSrcFl, "DVR Out - 1", decrypt1Fl, "In(Enc/Tag)");
				Connect(coms, graph, dvrmsSrcFl, "DVR Out - 3", decrypt3Fl, "In(Enc/Tag)");
				// Stream 1 feeds the muxer's audio pin and stream 3 its video pin. Muxer and sink
				// pin names come from configuration, so they must match whatever filters those
				// settings name.
				Connect(coms, graph, decrypt1Fl, "Out", muxFl, Config("Muxer Audio In"));
				Connect(coms, graph, decrypt3Fl, "Out", muxFl, Config("Muxer Video In"));
				Connect(coms, graph, muxFl, Config("Muxer Out"), writerFl, Config("Sink In"));

				Console.WriteLine("Converting to " + mpegFileName);
				(graph as IMediaControl).Run();
				EventCode eventCode;
				(graph as IMediaEvent).WaitForCompletion(Timeout.Infinite, out eventCode);
				if (eventCode != EventCode.Complete) {
					Console.WriteLine("Failed to convert " + mpegFileName + ": " + eventCode);
					return null;
				}
				Console.WriteLine("Converted " + mpegFileName);
			} finally {
				// Objects are released on a normal finish, a failed run and an exception thrown
				// above alike.
				foreach (object com in coms) {
					Marshal.ReleaseComObject(com);
				}
			}


			return mpegFileName;
		}

		private string Config(string name) {
			return ConfigurationManager.AppSettings[name];
		}

		private void Connect(List<object> coms, IGraphBuilder graph, IBaseFilter srcFilter, string outPinName, IBaseFilter destFilter, string inPinName) {
			// A missing pin or a failed connection throws, so the file is not converted.
			IPin outPin;
			DsError.ThrowExceptionForHR(srcFilter.FindPin(outPinName, out outPin));
			IPin inPin;
			DsError.ThrowExceptionForHR(destFilter.FindPin(inPinName, out inPin));
			// ConnectDirect joins exactly these two pins without inserting intermediate filters,
			// so their media types must already agree.
			DsError.ThrowExceptionForHR(graph.ConnectDirect(outPin, inPin, null));
			coms.Add(outPin);
			coms.Add(inPin);
		}
	}
}
