using System.Collections.Generic;

namespace FenreNia.Sign.CloudSign.VchasnoCap.Data.Session
{
    /// <summary>
    /// Opens a session (key id, and PIN or hashes) or signs hashes in a ready one.
    /// </summary>
    internal sealed class VchasnoCapSessionRequest
    {
        public string clientId { get; set; }

        public string pin { get; set; }

        public string description { get; set; }

        public List<string> hashes { get; set; }
    }
}
