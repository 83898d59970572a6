// Stand-in for DirectShow's filter graph manager: it connects pins directly and, on Run, streams
// each source file through the connected filters to the file writers before it returns.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DirectShowLib
{
    public class FilterGraph : IGraphBuilder, IMediaControl, IMediaEvent
    {
        const int E_POINTER = unchecked((int)0x80004003);

        readonly List<Filter> filters = new List<Filter>();

        public int AddFilter(IBaseFilter filter, string name)
        {
            if (filter == null)
                return E_POINTER;
            filters.Add((Filter)filter);
            return 0;
        }

        public int AddSourceFilter(string fileName, string filterName, out IBaseFilter filter)
        {
            filter = new SourceFilter(fileName);
            return AddFilter(filter, filterName);
        }

        // A missing pin leaves the link out, so nothing flows along it.
        public int ConnectDirect(IPin outPin, IPin inPin, object mediaType)
        {
            if (outPin == null || inPin == null)
                return E_POINTER;
            ((Pin)outPin).Connected = (Pin)inPin;
            return 0;
        }

        EventCode result;

        // Each file writer starts an empty file, then every source sends its whole file. A file
        // that cannot be read or written aborts the stream with an error event, as in DirectShow.
        public int Run()
        {
            result = EventCode.Complete;
            try
            {
                foreach (FileWriter writer in filters.OfType<FileWriter>())
                    writer.Create();
                foreach (SourceFilter source in filters.OfType<SourceFilter>())
                    source.Send();
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                result = EventCode.ErrorAbort;
            }
            return 0;
        }

        // Run has streamed everything already, so the graph has its final event.
        public int WaitForCompletion(int timeout, out EventCode eventCode)
        {
            eventCode = result;
            return 0;
        }
    }
}
