/*
 * Supplies certificate-authority data. The CA list is downloaded as JSON; if the download fails or
 * is empty, an embedded copy is read instead. A fixed test CA entry is then appended to the list.
 * The certificate bundle is downloaded on its own, with null returned on failure and no embedded
 * fallback. A static table maps short codes to registration codes.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Text.Json;
using System.Reflection;
using System.Threading.Tasks;
using NLog;

namespace FenreNia.Sign
{
    public static class CaInfoProvider
    {
        /// <summary>
        /// Keyed by short code with the default case-sensitive comparer.
        /// </summary>
        private static Dictionary<string, string> KnownEDRPOU = new Dictionary<string, string>
        {
            {"Vchasno", "41231992" },
            {"Privatbank", "14360570"},
            {"Monobank", "21133352"},
            {"Uakey", "36865753"},
            {"Acskidd", "43005393"},
            {"Diia", "43395033"},
            {"Uz", "40081258"},
            {"Masterkey", "30404750"},
            {"Uss", "32348248"},
            {"Ukrsibbank", "09807750"},
            {"Alfabank", "23494714"},
            {"CreditAgricole", "14361575"},
            {"Depositsign", "43005049"},
            {"Mil", "22991050"},
            {"Dpsu", "14321469"},
            {"Oree", "43064445"},
            {"Mvs", "00032684"},
            {"Canbu", "00032106"},
            {"Treasury", "37567646"},
            {"Altersign", "36049014"},
            {"Oschadbank", "00032129"},
            {"Gp", "00034051"},
			{"Itsway", "25279440"}
        };

        private const string CaInfosUrl = "https://czo.gov.ua/download/certificates/CAs.json";
        private const string CaCertificatesUrl = "https://czo.gov.ua/download/certificates/CACertificates.p7b";

        public static byte[] GetResource(string resourceName, Assembly assembly = null)
        {
            // Without an explicit assembly, the assembly that called this method is searched, so
            // resources from this assembly are found when it is called from within it.
            using (Stream s = (assembly ?? Assembly.GetCallingAssembly()).GetManifestResourceStream(resourceName))
            {
                // Returns null when no resource has this name.
                if (s == null)
                    return null;

                byte[] r = new byte[s.Length];
                s.Read(r, 0, r.Length);
                return r;
            }
        }

        public static string GetEDRPOUFromCode(string code)
        {
            // Returns null for an unknown code; a null code makes the dictionary throw.
            return KnownEDRPOU.TryGetValue(code, out var edrpou) ? edrpou : null;
        }

        public static async Task<List<CaInfo>> GetCaInfosAsync(ILogger logger = null)
        {
            byte[] caResource = null;
            try
            {
                 using (var webClient = new WebClient())
                 {
                    caResource = await webClient.DownloadDataTaskAsync(CaInfosUrl);
                 }
            }
            catch (Exception e)
            {
                // Any failure is logged, when a logger is given, and swallowed so the embedded
                // fallback can run.
                logger?.Error(e);
            }

            // Example: a download that throws leaves caResource null, so the embedded
            // "FenreNia.CAs.json" is used instead.
            if (caResource == null || caResource.Length == 0)
                caResource = GetResource("FenreNia.CAs.json");

            // Malformed JSON from either source throws here and is not caught in this method.
            var result = JsonSerializer.Deserialize<List<CaInfo>>(caResource);

            // Appended on every call after the downloaded or embedded entries; its code "TEST" is
            // not in the short-code table.
            result.Add(new CaInfo()
            {
                IssuerCNs = new []{"Тестовий ЦЗО"},
                Address = "http://ca-test.czo.gov.ua",
                OcspAccessPointAddress = "http://ca-test.czo.gov.ua/services/ocsp/",
                OcspAccessPointPort = "80",
                CmpAddress = "http://ca-test.czo.gov.ua/services/cmp/",
                TspAddress = "http://ca-test.czo.gov.ua/services/tsp/",
                TspAddressPort = "80",
                DirectAccess = true,
                CodeEDRPOU = "TEST",
            });

            return result;
        }

        public static async Task<byte[]> GetCaCertificatesAsync(ILogger logger = null)
        {
            try
            {
                 using (var webClient = new WebClient())
                 {
                    // Returning inside using disposes the client only after the awaited download
                    // completes.
                    return await webClient.DownloadDataTaskAsync(CaCertificatesUrl);
                 }
            }
            catch (Exception e)
            {
                logger?.Error(e);
            }

            // Reached only when the download threw; callers must handle null.
            return null;
        }
    }
}
