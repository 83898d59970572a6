// Stand-in for the DirectShowLib interop library, which is not served here and whose Windows
// DirectShow runtime (COM) cannot run on Linux. It declares only the types and members that the
// programs call, in the forms they call them; FilterMapper2.cs, Filter.cs and FilterGraph.cs
// implement them.
using System;
using System.Runtime.InteropServices.ComTypes;

namespace DirectShowLib
{
    public static class FilterCategory
    {
        public static readonly Guid BDACPCAFilters = new Guid("e757a7f8-524a-4848-b332-901c51da7e8c");
        public static readonly Guid LegacyAmFilterCategory = new Guid("a308bda5-4993-4429-8f31-ea6851405f45");
        public static readonly Guid AudioCompressorCategory = new Guid("470a894f-c18c-4e3d-b39c-0831e5b88d09");
        public static readonly Guid VideoCompressorCategory = new Guid("407b258f-49e4-406a-bc89-77236c51fae4");
    }

    public enum CDef
    {
        None = 0
    }

    public enum PinDirection
    {
        Input,
        Output
    }

    public enum EventCode
    {
        Complete = 1,
        ErrorAbort = 3
    }

    public struct PinInfo
    {
        public IBaseFilter filter;
        public PinDirection dir;
        public string name;
    }

    public static class DsError
    {
        // Throws the exception that matches a failure HRESULT; success codes pass.
        public static void ThrowExceptionForHR(int hr)
        {
            System.Runtime.InteropServices.Marshal.ThrowExceptionForHR(hr);
        }
    }

    public interface IFilterMapper3
    {
        int GetICreateDevEnum(out ICreateDevEnum devEnum);
    }

    public interface ICreateDevEnum
    {
        int CreateClassEnumerator(Guid category, out IEnumMoniker enumMoniker, CDef flags);
    }

    public interface IPropertyBag
    {
        int Read(string propName, out object value, object errorLog);
    }

    public interface IBaseFilter
    {
        int EnumPins(out IEnumPins enumPins);
        int FindPin(string id, out IPin pin);
    }

    public interface IEnumPins
    {
        int Next(int count, IPin[] pins, out int fetched);
    }

    public interface IPin
    {
        int QueryPinInfo(out PinInfo info);
    }

    public interface IFileSinkFilter
    {
        int SetFileName(string fileName, object mediaType);
    }

    public interface IGraphBuilder
    {
        int AddFilter(IBaseFilter filter, string name);
        int AddSourceFilter(string fileName, string filterName, out IBaseFilter filter);
        int ConnectDirect(IPin outPin, IPin inPin, object mediaType);
    }

    public interface IMediaControl
    {
        int Run();
    }

    public interface IMediaEvent
    {
        int WaitForCompletion(int timeout, out EventCode eventCode);
    }
}
