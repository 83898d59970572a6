/*
 * Scans four DirectShow filter categories once, at construction, and maps each filter's friendly
 * name to its device moniker. Get later binds the stored moniker for a requested name into a
 * filter object, so lookups do not enumerate devices again. Converter calls Get once per filter it
 * needs, including twice for the same name.
 */
using System;
using System.Collections.Generic;

using DirectShowLib;
using System.Runtime.InteropServices;

namespace dvrms2mpgbatch {
	public class FilterManager {
		public FilterManager() {
			ICreateDevEnum enumDev;
			monikers = new Dictionary<string, System.Runtime.InteropServices.ComTypes.IMoniker>();
			IFilterMapper3 mapper = new FilterMapper2() as IFilterMapper3;
			mapper.GetICreateDevEnum(out enumDev);
			Guid[] categories = {
				FilterCategory.BDACPCAFilters,
				FilterCategory.LegacyAmFilterCategory,
				FilterCategory.AudioCompressorCategory,
				FilterCategory.VideoCompressorCategory
			};
			foreach (Guid category in categories) {
				System.Runtime.InteropServices.ComTypes.IEnumMoniker filterMonikerEnum;

				enumDev.CreateClassEnumerator(category, out filterMonikerEnum, CDef.None);
				filterMonikerEnum.Reset();
				// A zero pointer means no fetched count is reported. The loop ends as soon as Next
				// returns non-zero, which happens once no single moniker can be fetched.
				IntPtr fetchedCount = IntPtr.Zero;
				System.Runtime.InteropServices.ComTypes.IMoniker[] moniker = new System.Runtime.InteropServices.ComTypes.IMoniker[1];
				while (filterMonikerEnum.Next(1, moniker, fetchedCount) == 0) {
					// When two filters share a friendly name, the one enumerated last wins, across
					// all categories. A filter whose name cannot be read is left out, so one broken
					// filter does not stop the batch.
					try {
						monikers[GetFilterName(moniker[0])] = moniker[0];
					} catch (Exception) {
					}
				}
				Marshal.ReleaseComObject(filterMonikerEnum);
			}
			// Only the enumerators are released here. The monikers stay referenced in the map so
			// they can be bound later.
			Marshal.ReleaseComObject(enumDev);
		}


		private Dictionary<string, System.Runtime.InteropServices.ComTypes.IMoniker> monikers;

		/// <summary>
		/// A null or unknown name returns null instead of throwing, so callers must be prepared for
		/// a missing filter.
		/// </summary>
		public IBaseFilter Get(string name) {
			System.Runtime.InteropServices.ComTypes.IMoniker moniker;
			if (name == null || !monikers.TryGetValue(name, out moniker))
				moniker = null;
			if (moniker == null)
				return null;
			return GetFilter(moniker);
		}
		private string GetFilterName(System.Runtime.InteropServices.ComTypes.IMoniker filterMoniker) {
			object objBag;

			Guid guidBag = typeof(IPropertyBag).GUID;
			filterMoniker.BindToStorage(null, null, ref guidBag, out objBag);
			IPropertyBag pbag = objBag as IPropertyBag;
			object dispName;
			// A FriendlyName value that is not a string yields null. Using null as a map key then
			// throws, and the constructor's catch skips that filter.
			pbag.Read("FriendlyName", out dispName, null);
			string name = dispName as string;
			Marshal.ReleaseComObject(objBag);
			return name;
		}
		private IBaseFilter GetFilter(System.Runtime.InteropServices.ComTypes.IMoniker filterMoniker) {
			object filterBase;
			Guid IID_FB = typeof(IBaseFilter).GUID;
			// Each call performs its own bind on the stored moniker.
			filterMoniker.BindToObject(null, null, ref IID_FB, out filterBase);
			IBaseFilter filter = filterBase as IBaseFilter;
			return filter;
		}
	}
}
