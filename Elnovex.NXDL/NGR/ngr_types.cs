namespace Elnovex.NXDL.NGR
{
    /// <summary>
    /// Which view's draw args an NXDrawArgs is. Each view part names its own value in its own
    /// style (010 eIMAGE, 011 DAT_Milmap, 014 NVideo, 012 DAT_Planet); they are different views.
    /// </summary>
    public enum eDrawArgsType
    {
        eIMAGE = 0,
        DAT_Milmap = 1,
        NVideo = 2,
        DAT_Planet = 3
    }

    /// <summary>
    /// How a texture is sampled when drawn larger or smaller than it is.
    /// </summary>
    public enum eTexFilterType
    {
        eBilinear
    }

    /// <summary>
    /// Where text sits against its anchor point, top to bottom.
    /// </summary>
    public enum eTextAlignV
    {
        Top = 0,
        Center = 1,
        Bottom = 2
    }
}
