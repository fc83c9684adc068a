using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace FenreNia.Sign.CloudSign.VchasnoCap.Data.Session
{
    /// <summary>
    /// A signing session: opened for a key (with its PIN, or for hashes the user confirms in the
    /// app); signatures come in the order of the hashes once it is provided.
    /// </summary>
    internal sealed class VchasnoCapSession
    {
        public string id { get; set; }

        [JsonConverter(typeof(JsonStringEnumConverter))]
        public VchasnoCapSessionStatus status { get; set; }

        public string message { get; set; }

        public List<string> signatures { get; set; }
    }
}
