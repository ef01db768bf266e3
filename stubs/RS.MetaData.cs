// Stand-in for the native core's raster metadata (Elnovex.XDL.RS.XRSMetaData): text values by
// section and key, kept in NativeHeap's table; the keys of a section list in ordinal order.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Elnovex.XDL;
using Elnovex.XDL.RS;

namespace Elnovex.XDL.RS
{
    [StructLayout(LayoutKind.Sequential, Size = 144)]
    public struct XRSMetaData
    {
        public long Reserved;
    }

    internal sealed class RsMetaData : Dictionary<string, SortedDictionary<string, string>>
    {
        internal SortedDictionary<string, string> Section(string name)
        {
            SortedDictionary<string, string> section;
            if (!TryGetValue(name ?? string.Empty, out section))
            {
                section = new SortedDictionary<string, string>(System.StringComparer.Ordinal);
                this[name ?? string.Empty] = section;
            }
            return section;
        }
    }
}

internal unsafe partial class Module1
{
    internal static XRSMetaData* CloneMetaData(XRSMetaData* p)
    {
        *p = default(XRSMetaData);
        return p;
    }

    internal static string[] GetMetaDataKeyList(XRSMetaData* p, string section)
    {
        return NativeHeap.State<RsMetaData>(p).Section(section).Keys.ToArray();
    }

    /// <summary>
    /// An empty string for a key the section does not hold.
    /// </summary>
    internal static string GetMetaDataValue(XRSMetaData* p, string key, string section)
    {
        string value;
        return key != null && NativeHeap.State<RsMetaData>(p).Section(section).TryGetValue(key, out value) ? value : string.Empty;
    }

    internal static void SetMetaDataValue(XRSMetaData* p, string key, string value, string section)
    {
        if (key != null)
        {
            NativeHeap.State<RsMetaData>(p).Section(section)[key] = value ?? string.Empty;
        }
    }
}
