/*
 * Implements ICertificatePolicy, accepting a server certificate only when the reported problem
 * code is zero and rejecting it for any other code.
 */
using System.Net;
using System.Security.Cryptography.X509Certificates;

namespace SylaRia
{
  public class TrustAllCertificatePolicy : ICertificatePolicy
  {
    public TrustAllCertificatePolicy()
    {
    }

    public bool CheckValidationResult(ServicePoint spt, X509Certificate cer, WebRequest wrt, int iProblem)
    {
      return iProblem == 0;
    }
  }
}
