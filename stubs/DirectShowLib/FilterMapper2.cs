// Stand-in for DirectShow's filter mapper and device enumerator: instead of the Windows registry it
// enumerates a small fixed table of installed filters, one moniker each, by category.
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace DirectShowLib
{
    public class FilterMapper2 : IFilterMapper3, ICreateDevEnum
    {
        // Category, friendly name, input pins, output pins. A filter with no output pin is a file
        // writer; one with no name is a broken registration whose moniker has no property bag.
        static readonly (Guid Category, string Name, string[] Inputs, string[] Outputs)[] Installed =
        {
            (FilterCategory.BDACPCAFilters, "Decrypt/Tag", new[] { "In(Enc/Tag)" }, new[] { "Out" }),
            (FilterCategory.LegacyAmFilterCategory, null, new[] { "In" }, new[] { "Out" }),
            (FilterCategory.LegacyAmFilterCategory, "MPEG Muxer", new[] { "Audio In", "Video In" }, new[] { "Out" }),
            (FilterCategory.LegacyAmFilterCategory, "File Writer", new[] { "In" }, new string[0]),
            (FilterCategory.AudioCompressorCategory, "Audio Encoder", new[] { "In" }, new[] { "Out" }),
            (FilterCategory.VideoCompressorCategory, "Video Encoder", new[] { "In" }, new[] { "Out" }),
        };

        public int GetICreateDevEnum(out ICreateDevEnum devEnum)
        {
            devEnum = this;
            return 0;
        }

        public int CreateClassEnumerator(Guid category, out IEnumMoniker enumMoniker, CDef flags)
        {
            // For a category with no entries this stub returns 0 with an empty enumerator, where
            // DirectShow's CreateClassEnumerator returns S_FALSE and a null enumerator; the flags
            // argument is ignored here.
            enumMoniker = new MonikerEnum(Installed.Where(f => f.Category == category)
                .Select(f => new Moniker(f.Name, f.Inputs, f.Outputs)).ToArray());
            return 0;
        }

        class MonikerEnum : IEnumMoniker
        {
            readonly IMoniker[] monikers;
            int position;

            public MonikerEnum(IMoniker[] monikers)
            {
                this.monikers = monikers;
            }

            // Answers 0 (S_OK) when all the requested monikers were copied, 1 (S_FALSE) otherwise.
            public int Next(int celt, IMoniker[] rgelt, IntPtr pceltFetched)
            {
                // pceltFetched is ignored here, whereas IEnumMoniker.Next writes the fetched count
                // through it when it is not null.
                int fetched = 0;
                while (fetched < celt && position < monikers.Length)
                    rgelt[fetched++] = monikers[position++];
                return fetched == celt ? 0 : 1;
            }

            public void Reset()
            {
                position = 0;
            }

            /// <summary>
            /// Skip and Clone throw in this stub, while DirectShow's device enumerator supports
            /// both.
            /// </summary>
            public int Skip(int celt) => throw new NotSupportedException();
            public void Clone(out IEnumMoniker ppenum) => throw new NotSupportedException();
        }

        class Moniker : IMoniker
        {
            readonly string name;
            readonly string[] inputs, outputs;

            public Moniker(string name, string[] inputs, string[] outputs)
            {
                this.name = name;
                this.inputs = inputs;
                this.outputs = outputs;
            }

            // Every bind makes a new filter instance.
            public void BindToObject(IBindCtx pbc, IMoniker pmkToLeft, ref Guid riidResult, out object ppvResult)
            {
                // The bind context and riidResult are ignored; each entry binds to a managed
                // Filter or FileWriter rather than to the requested COM interface.
                ppvResult = outputs.Length == 0 ? new FileWriter(inputs) : new Filter(inputs, outputs);
            }

            // Fails as COM interop does, with an exception for the failure HRESULT.
            public void BindToStorage(IBindCtx pbc, IMoniker pmkToLeft, ref Guid riid, out object ppvObj)
            {
                if (name == null)
                    throw new COMException("no property bag", unchecked((int)0x80070002));
                ppvObj = new PropertyBag(name);
            }

            public void Reduce(IBindCtx pbc, int dwReduceHowFar, ref IMoniker ppmkToLeft, out IMoniker ppmkReduced) => throw new NotSupportedException();
            public void ComposeWith(IMoniker pmkRight, bool fOnlyIfNotGeneric, out IMoniker ppmkComposite) => throw new NotSupportedException();
            public void Enum(bool fForward, out IEnumMoniker ppenumMoniker) => throw new NotSupportedException();
            public int IsEqual(IMoniker pmkOtherMoniker) => throw new NotSupportedException();
            public void Hash(out int pdwHash) => throw new NotSupportedException();
            public int IsRunning(IBindCtx pbc, IMoniker pmkToLeft, IMoniker pmkNewlyRunning) => throw new NotSupportedException();
            public void GetTimeOfLastChange(IBindCtx pbc, IMoniker pmkToLeft, out FILETIME pFileTime) => throw new NotSupportedException();
            public void Inverse(out IMoniker ppmk) => throw new NotSupportedException();
            public void CommonPrefixWith(IMoniker pmkOther, out IMoniker ppmkPrefix) => throw new NotSupportedException();
            public void RelativePathTo(IMoniker pmkOther, out IMoniker ppmkRelPath) => throw new NotSupportedException();
            public void GetDisplayName(IBindCtx pbc, IMoniker pmkToLeft, out string ppszDisplayName) => throw new NotSupportedException();
            public void ParseDisplayName(IBindCtx pbc, IMoniker pmkToLeft, string pszDisplayName, out int pchEaten, out IMoniker ppmkOut) => throw new NotSupportedException();
            public int IsSystemMoniker(out int pdwMksys) => throw new NotSupportedException();
            public void GetClassID(out Guid pClassID) => throw new NotSupportedException();
            public int IsDirty() => throw new NotSupportedException();
            public void Load(IStream pStm) => throw new NotSupportedException();
            public void Save(IStream pStm, bool fClearDirty) => throw new NotSupportedException();
            public void GetSizeMax(out long pcbSize) => throw new NotSupportedException();
        }

        class PropertyBag : IPropertyBag
        {
            readonly string friendlyName;

            public PropertyBag(string friendlyName)
            {
                this.friendlyName = friendlyName;
            }

            // Answers E_INVALIDARG for any property but "FriendlyName".
            public int Read(string propName, out object value, object errorLog)
            {
                value = propName == "FriendlyName" ? friendlyName : null;
                return value == null ? unchecked((int)0x80070057) : 0;
            }
        }
    }
}
