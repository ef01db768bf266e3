using Elnovex.NXDL.NGR;
using System;

namespace Elnovex.NXDL.NSCENE
{
    /// <summary>
    /// Draws a scene object with the host's draw arguments and attributes; true when drawn.
    /// </summary>
    public delegate bool XscObj_Draw_Inner(NXDrawArgs Args, XscAttrSet AttrSet);

    public partial class XscObj
    {
        /// <summary>
        /// Takes the native object at obj as this wrapper's. With bAddToGC it enters the scene map
        /// (Xfn), which makes it available and has the wrapper free it; without, it stays with its
        /// owner and is never available through this wrapper.
        /// </summary>
        protected unsafe void RegisterUnmanedObj(IntPtr obj, bool bAddToGC = true)
        {
            m_pObj = (Elnovex.XDL.SCENE.XscObj*)obj.ToPointer();
            if (bAddToGC && obj != IntPtr.Zero)
            {
                Xfn.AddToGCMapSC(obj);
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Frees the native object if this wrapper entered it in the scene map, and lets go of it.
        /// </summary>
        private unsafe void fck()
        {
            if (Xfn.RemoveFromGCMapSC(new IntPtr((void*)m_pObj)))
            {
                Elnovex.XDL.SCENE.XscObj.DeleteUnmanageObj(m_pObj);
            }
            m_pObj = null;
        }

        /// <summary>
        /// Scene objects are drawn by the native renderer, which is not here: nothing is drawn
        /// (false). A managed object (XscObjEx) overrides these to draw itself.
        /// </summary>
        public virtual bool Draw(NXDrawArgs Args, XscAttrSet AttrSet)
        {
            return false;
        }

        public virtual bool OrthoDraw(NXDrawArgs Args, XscAttrSet AttrSet)
        {
            return false;
        }
    }
}
