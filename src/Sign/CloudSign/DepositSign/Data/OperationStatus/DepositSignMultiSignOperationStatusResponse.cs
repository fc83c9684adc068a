/*
 * Status reply for a multi-hash sign operation: the shared status and error fields plus one result
 * per hash. InternalSignAsync polls for it, and the array SignAsync maps each result back to its
 * requests.
 */
using System.Collections.Generic;
using FenreNia.Sign.CloudSign.DepositSign.Data.Common;
using FenreNia.Sign.CloudSign.DepositSign.Data.Sign;

namespace FenreNia.Sign.CloudSign.DepositSign.Data.OperationStatus
{
    class DepositSignMultiSignOperationStatusResponse : DepositSignResponseBase
    {
        // signatures
        // List<DepositSignSignResult>
        // Массив полученных подписей.
        public List<DepositSignSignResult> signatures { get; set; }
    }
}
