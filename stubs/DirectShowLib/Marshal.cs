// Stand-in for COM release: System.Runtime.InteropServices.Marshal.ReleaseComObject throws on
// Linux for anything that is not a COM wrapper, and the DirectShowLib stand-in's objects are plain
// managed objects. This class lies in the global namespace, so C# finds it before the
// using-imported Marshal and the programs' calls stay as they are.
public static class Marshal
{
    // Managed objects are collected by the garbage collector; there is no reference count to drop.
    public static int ReleaseComObject(object o)
    {
        return 0;
    }
}
