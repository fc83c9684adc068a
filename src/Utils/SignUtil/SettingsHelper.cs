/*
 * Passes CA service settings to the IEUSignCP setters. ConfigureCaFromCertificate first applies
 * the CA-wide TSP, OCSP and CMP settings through ConfigureCa. It then passes the certificate's own
 * TSP address and, unless OCSP is disabled, its OCSP address, so those are the last values set.
 * The CA's ports are kept in both cases. A null CaInfo makes either method return without changing
 * anything.
 */
using FenreNia.Sign;
using FenreNia.Sign.Data;
using System.Linq;

namespace FenreNia.Utils.SignUtil
{
    public static class SettingsHelper
    {
        public static void ConfigureCaFromCertificate(CaInfo caInfo, CertificateInfo certificateInfo, bool disableUsingOcspServer = false)
        {
            if (caInfo == null)
                return;

            ConfigureCa(caInfo, disableUsingOcspServer);

            if (certificateInfo != null)
            {
                IEUSignCP.SetTSPSettings(true,
                    certificateInfo.TSPAccessInfo, caInfo.TspAddressPort);

                if (!disableUsingOcspServer)
                {
                    IEUSignCP.SetOCSPSettings(true,
                        true,
                        certificateInfo.OCSPAccessInfo,
                        caInfo.OcspAccessPointPort);
                }
            }
        }

        public static void ConfigureCa(CaInfo caInfo, bool disableUsingOcspServer = false)
        {
            if (caInfo == null)
                return;

            IEUSignCP.SetTSPSettings(true, caInfo.TspAddress, caInfo.TspAddressPort);
            if (disableUsingOcspServer)
            {
                // Disabling OCSP clears both flags and passes empty address and port.
                IEUSignCP.SetOCSPSettings(false, false, "", "");
            }
            else
            {
                IEUSignCP.SetOCSPSettings(true, true, caInfo.OcspAccessPointAddress, caInfo.OcspAccessPointPort);
            }

            // The CMP port is fixed at "80" whatever the CA data says; First throws if IssuerCNs
            // is empty and fails if it is null.
            IEUSignCP.SetCMPSettings(true, caInfo.CmpAddress, "80", caInfo.IssuerCNs.First());
        }
    }
}
