
namespace Elnovex.NXDL.NVC
{
    public partial class XvcObj
    {
        /// <summary>
        /// Takes the native object at pObj as this wrapper's; ReleaseUnmanaged frees it.
        /// </summary>
        protected unsafe void RegisterUnmanedObj(XDL.XvcObj* pObj)
        {
            m_pObj = pObj;
        }

        /// <summary>
        /// Frees the native object once; later calls find nothing attached.
        /// </summary>
        protected unsafe void ReleaseUnmanaged()
        {
            if (m_pObj != null)
            {
                NativeMethods.XvcObj_Delete(m_pObj);
                m_pObj = null;
            }
        }
    }
}
