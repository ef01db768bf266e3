// Stand-in for the native licence check behind Xfn. There is no licence server here: the check
// always refuses, with the licence type Error, and nothing sets it otherwise.
namespace Elnovex.NXDL
{
    public static partial class Xfn
    {
        public static bool IsValidLicense(ref eLicenseType licenseType, ref string strApp, ref string strExpire, ref string strCompany)
        {
            licenseType = eLicenseType.Error;
            return false;
        }
    }
}
