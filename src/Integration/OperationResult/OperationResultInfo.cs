/*
 * A result with status and message but no value. Its factories forward to the base helpers with
 * OperationResultInfo as the type to build. From reduces any other result to this valueless form.
 */
using FenreNia.Sign;
using System;
using System.Collections.Generic;

namespace FenreNia.Integration.OperationResult
{
    public class OperationResultInfo : OperationResultBase
    {
        public static OperationResultInfo CreateSuccessful()
        {
            return new OperationResultInfo() { Status = OperationStatus.Success };
        }

        public static OperationResultInfo CreateError(string message, List<string> details = null)
        {
            return CreateError<OperationResultInfo>(message, details);
        }

        public static OperationResultInfo CreateError<T>(T result)
            where T : OperationResultBase
        {
            return CreateError<OperationResultInfo, T>(result);
        }

        public static OperationResultInfo CreateError(Exception e, string additionalMessage = null)
        {
            return CreateError<OperationResultInfo>(e, additionalMessage);
        }

        /// <summary>
        /// The message is the text IEUSignCP.GetErrorDesc returns for the numeric code e.
        /// </summary>
        public static OperationResultInfo CreateEUSignError(int e, List<string> details = null)
        {
            return CreateError<OperationResultInfo>(IEUSignCP.GetErrorDesc(e), details);
        }

        /// <summary>
        /// result must not be null, because IsSuccessful is read before any check. A success
        /// becomes a fresh success with no message. Any other status becomes Error, with the
        /// message and details copied.
        /// </summary>
        public static OperationResultInfo From<T>(T result)
            where T : OperationResultBase
        {
            if (result.IsSuccessful)
            {
                return CreateSuccessful();
            }
            return CreateError<T>(result);
        }
    }
}
