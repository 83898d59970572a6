/*
 * Indexes the DirectShow filters registered in four categories by friendly name, so callers can
 * create a filter from its display name alone. The constructor walks each category's moniker
 * enumerator and records name-to-moniker pairs. Get later binds the stored moniker to an
 * IBaseFilter. Monikers are kept rather than filter objects, so each Get call binds again.
 */
using System;
using System.Collections.Generic;
using DirectShowLib;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace dvrms2mpg
{
    public class FilterManager
    {
        Dictionary<string, IMoniker> monikers;

        public FilterManager()
        {
            ICreateDevEnum devEnum;
            monikers = new Dictionary<string, IMoniker>();

            IFilterMapper3 mapper = new FilterMapper2() as IFilterMapper3;
            mapper.GetICreateDevEnum(out devEnum);

            // Categories are scanned in this order, so when a name appears in several, the moniker
            // from the later category is the one kept.
            Guid[] filterCategories = new Guid[]{
                FilterCategory.BDACPCAFilters,
                FilterCategory.LegacyAmFilterCategory,
                

                FilterCategory.AudioCompressorCategory,
                FilterCategory.VideoCompressorCategory,

            };
            
            foreach (Guid filterCategory in filterCategories)
            {

                IEnumMoniker enumMoniker;
                devEnum.CreateClassEnumerator(filterCategory, out enumMoniker, CDef.None);

                enumMoniker.Reset();

                IntPtr fetched = new IntPtr();

                IMoniker[] moniker = new IMoniker[1];
                // Next returns 0 only when it delivered the one requested moniker, and the
                // single-slot array is reused on each pass.
                while (enumMoniker.Next(1, moniker, fetched) == 0)
                {
                    // Duplicate friendly names collapse to the last moniker seen. A filter whose
                    // name cannot be read is left out, so one broken filter does not stop the
                    // program.
                    try
                    {
                        monikers[GetFilterName(moniker[0])] = moniker[0];
                    }
                    catch (Exception)
                    {
                    }

                }

                Marshal.ReleaseComObject(enumMoniker);
            }

            Marshal.ReleaseComObject(devEnum);
        }

        public IBaseFilter Get(string name)
        {
            IMoniker moniker;
            // An unknown name gives null instead of throwing, which leaves the caller to handle
            // the missing filter.
            if (!monikers.TryGetValue(name, out moniker) || moniker == null)
                return null;

            return GetFilter(moniker);
        }

        private string GetFilterName(IMoniker filterMoniker)
        {
            object obj;
            Guid bagId = typeof(IPropertyBag).GUID;

            filterMoniker.BindToStorage(null, null, ref bagId, out obj);
            IPropertyBag bag = obj as IPropertyBag;

            object name;
            bag.Read("FriendlyName", out name, null);

            // A FriendlyName that is not a string gives null here, which then fails as a
            // dictionary key and is skipped by the constructor's catch.
            string filterName = name as string;
            Marshal.ReleaseComObject(obj);

            return filterName;

        }

        private IBaseFilter GetFilter(IMoniker filterMoniker)
        {
            object obj;
            Guid iid = typeof(IBaseFilter).GUID;

            filterMoniker.BindToObject(null, null, ref iid, out obj);
            IBaseFilter filter = obj as IBaseFilter;

            return filter;
        }
    }
}
