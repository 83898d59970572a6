/*
 * Lists DirectShow filters from four categories, printing each filter's friendly name followed by
 * the direction and name of each of its pins. Main obtains a device enumerator from the filter
 * mapper, walks the monikers of each category, and calls GetFilterName and then GetFilter on each
 * moniker. GetFilterName reads the moniker's property bag, and GetFilter binds the moniker to a
 * live filter whose pins are then enumerated. Every COM object obtained along the way is released
 * explicitly once it has been used.
 */
using DirectShowLib;
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace listfilters
{
    class Program
    {
        static void Main(string[] args)
        {
            ICreateDevEnum devEnum;
            IFilterMapper3 mapper =
                (new FilterMapper2() as IFilterMapper3);
            // The device enumerator is obtained through the mapper and released only after all
            // four categories are done.
            mapper.GetICreateDevEnum(out devEnum);
            Guid[] guidArray =
                   new Guid[] {FilterCategory.BDACPCAFilters,
                               FilterCategory.LegacyAmFilterCategory,
                               FilterCategory.AudioCompressorCategory,
                               FilterCategory.VideoCompressorCategory };
            foreach (Guid category in guidArray)
            {
                devEnum.CreateClassEnumerator(category, out IEnumMoniker em, CDef.None);
                // A category with no registered entries gives a null enumerator, so it is skipped.
                if (em == null)
                {
                    continue;
                }
                em.Reset();
                var pNumFetched = new IntPtr();
                IMoniker[] m = new IMoniker[1];
                // Next returns 0 only while it fetched a moniker, so any other code ends the loop;
                // passing a zero pointer means the fetched count is not written back.
                while (em.Next(1, m, pNumFetched) == 0)
                {
                    // A filter whose name cannot be read is skipped silently, as is one that fails
                    // to bind or enumerate its pins once its name is printed, so one broken filter
                    // does not stop the listing.
                    try
                    {
                        Console.WriteLine("Filter: \"" + GetFilterName(m[0]) + "\"");
                        var baseFilter = GetFilter(m[0]);

                        baseFilter.EnumPins(out IEnumPins enumPins);
                        IPin[] pins = new IPin[1];

                        while (enumPins.Next(1, pins, out int fetched) == 0)
                        {
                            // Each pin and the filter reference in its info are released once
                            // printed.
                            pins[0].QueryPinInfo(out PinInfo info);
                            Console.WriteLine("  Pin " + info.dir + ": \"" + info.name + "\"");
                            Marshal.ReleaseComObject(info.filter);
                            Marshal.ReleaseComObject(pins[0]);
                        }

                        Marshal.ReleaseComObject(enumPins);
                        Marshal.ReleaseComObject(baseFilter);
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        // The moniker is released here whether the filter was listed or skipped by
                        // the catch.
                        Marshal.ReleaseComObject(m[0]);
                    }
                }
                Marshal.ReleaseComObject(em);
            }
            Marshal.ReleaseComObject(devEnum);
        }

        private static IBaseFilter GetFilter(IMoniker filterMoniker)
        {
            Guid baseFilterGuid = typeof(IBaseFilter).GUID;
            // The IBaseFilter interface ID asks BindToObject to create the filter object itself.
            filterMoniker.BindToObject(null, null, ref baseFilterGuid, out object o);
            IBaseFilter filter = o as IBaseFilter;
            return filter;
        }

        private static string GetFilterName(IMoniker filterMoniker)
        {
            Guid propertyGuid = typeof(IPropertyBag).GUID;
            // Asking for IPropertyBag through BindToStorage reads the filter's registration data
            // without creating the filter.
            filterMoniker.BindToStorage(null, null, ref propertyGuid, out object o);
            IPropertyBag bag = o as IPropertyBag;
            // Throws if the moniker has no property bag; the caller's catch skips that filter.
            bag.Read("FriendlyName", out object name, null);
            string friendlyName = name as string;
            // Only the name is needed, so the bag is released before returning.
            Marshal.ReleaseComObject(o);
            return friendlyName;
        }
    }
}
