using System;

namespace Elnovex.NXDL.NSCENE
{
    public partial class XscPolyLine
    {
        #region Nested Type Specifiers

        /// <summary>
        /// Starts at 1, so a default value of 0 is none of the named members.
        /// </summary>
        public enum eLineType : int
        {
            Line = 1 ,
            LinearRing ,
            LineString
        };
        #endregion
    }
}
