/*
 * Describes one certificate authority as read from a JSON list: its registration code, issuer
 * common names, service addresses and ports, and a direct-access flag. The JSON names are mapped
 * explicitly through attributes.
 */
using System.Text.Json.Serialization;
using System.Linq;

namespace FenreNia.Sign
{
    public class CaInfo
    {
        [JsonPropertyName("codeEDRPOU")]
        public string CodeEDRPOU { get; set; }

        public string DisplayName
        {
            // Uses the first issuer name, and falls back to "---" when the array is null or empty.
            get { return IssuerCNs?.FirstOrDefault() ?? "---"; }
        }

        [JsonPropertyName("issuerCNs")]
        public string[] IssuerCNs { get; set; }

        [JsonPropertyName("address")]
        public string Address { get; set; }

        [JsonPropertyName("ocspAccessPointAddress")]
        public string OcspAccessPointAddress { get; set; }

        /// <summary>
        /// Ports are kept as strings and passed on unchanged to the signing settings.
        /// </summary>
        [JsonPropertyName("ocspAccessPointPort")]
        public string OcspAccessPointPort { get; set; }
        
        [JsonPropertyName("cmpAddress")]
        public string CmpAddress { get; set; }

        [JsonPropertyName("tspAddress")]
        public string TspAddress { get; set; }

        [JsonPropertyName("tspAddressPort")]
        public string TspAddressPort { get; set; }

        [JsonPropertyName("directAccess")]
        public bool DirectAccess { get; set; }
    }
}
