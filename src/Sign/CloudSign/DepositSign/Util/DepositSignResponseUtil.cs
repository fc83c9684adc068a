/*
 * Turns a DepositSign response's error fields into text: an empty string for code 0, otherwise the
 * server's message or, when that is null, a message looked up from the code.
 */
using System;
using System.Runtime.CompilerServices;
using FenreNia.Sign.CloudSign.DepositSign.Data.Common;

namespace FenreNia.Sign.CloudSign.DepositSign.Util
{
    internal static class DepositSignResponseUtil
    {
        internal static string GetErrorMessage(this DepositSignResponseBase response)
        {
            if (response == null)
            {
                throw new ArgumentNullException(nameof(response));
            }

            if (response.errorCode == 0)
            {
                return string.Empty;
            }

            return response.errorMessage ?? DepositSignErrorUtil.GetErrorCodeMessage(response.errorCode);
        }
    }
}
