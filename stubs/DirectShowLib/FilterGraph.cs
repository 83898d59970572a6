// Stand-in for DirectShow's filter graph manager: it connects pins directly and, on Run, streams
// each source file through the connected filters to the file writers before it returns.
using System.Collections.Generic;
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

        // Each file writer starts an empty file, then every source sends its whole file.
        public int Run()
        {
            foreach (FileWriter writer in filters.OfType<FileWriter>())
                writer.Create();
            foreach (SourceFilter source in filters.OfType<SourceFilter>())
                source.Send();
            return 0;
        }

        // Run has streamed everything already, so the graph is complete.
        public int WaitForCompletion(int timeout, out EventCode eventCode)
        {
            eventCode = EventCode.Complete;
            return 0;
        }
    }
}
