using System.Net;
using System.Security.Cryptography.X509Certificates;

public class MyPolicy : ICertificatePolicy
{
    // Default policy for certificate validation.
    public bool CheckValidationResult(ServicePoint srvPoint,
        X509Certificate certificate, System.Net.WebRequest request, int certificateProblem)
    {
        // Accepts a certificate only when the platform reported no problem, which it signals with
        // a zero code.
        return certificateProblem == 0;
    } //end CheckValidationResult
} //end MyPolicy
