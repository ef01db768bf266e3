namespace Elnovex.NXDL.NXVideo
{
    // Vignette filter parameters
    public class XVideoFilterVignetteParam
    {
        /// <summary>
        /// The values are explicit integers, so casting to or from int keeps these exact numbers.
        /// </summary>
        public enum eVignetteMode { Luma = 1001, Chroma = 1011, Hue = 1012 };
        public eVignetteMode mode;
        public float focalLength;
        public float coef1;
        public float coef2;
        public float coef3;

        /// <summary>   
        /// Initializes a new instance of the XVideoFilterVignetteParam class.
        /// </summary>
        public XVideoFilterVignetteParam()
        {
            mode = eVignetteMode.Luma;
            focalLength = (float)1.0;
            coef1 = 0;
            coef2 = 0;
            coef3 = 0;
        }

    }
}
