/*
 * Certificate policy that RestClient installs process-wide; it accepts a server certificate only
 * when the reported problem code is zero.
 */
using System.Net;
using System.Security.Cryptography.X509Certificates;

namespace MelraVia.MT.Mobile.Web
{
    public class TrustAllCertificatePolicy : ICertificatePolicy
    {
        public bool CheckValidationResult(ServicePoint srvPoint, X509Certificate certificate, WebRequest request, int certificateProblem)
        {
            return certificateProblem == 0;
        }
    }
}
