/*
 * Holds the common shape of every operation result: a status, a message and an optional list of
 * detail lines. It also has protected factories that derived types use to build error instances
 * from another result, from plain text or from an exception.
 */
using FenreNia.Utils;
using System;
using System.Collections.Generic;

namespace FenreNia.Integration.OperationResult
{
    public abstract class OperationResultBase
    {
        public OperationStatus Status { get; set; }

        public string StatusMessage { get; set; }
        public List<string> StatusDetails { get; set; }


        /// <summary>
        /// True only for OperationStatus.Success.
        /// </summary>
        public bool IsSuccessful => Status == OperationStatus.Success;

        public override string ToString()
        {
            // For example, this yields "OperationResultInfo, Status = Error, StatusMessage =
            // 'Timeout'", and the StatusMessage part is dropped when the message is null or empty.
            return string.Format("{0}, Status = {1}{2}",
                this.GetType().Name,
                this.Status,
                StringUtil.IsNullOrEmpty(this.StatusMessage) ? string.Empty : ", StatusMessage = '" + this.StatusMessage + "'");
        }

        protected static T CreateError<T, TOther>(TOther otherResult)
            where T : OperationResultBase, new()
            where TOther : OperationResultBase
        {
            // A null source gives a null result, not an error instance.
            if (otherResult == null)
            {
                return null;
            }

            // The status is always Error, even if otherResult was successful. The details list is
            // assigned by reference, so both results share the same list.
            return new T()
            {
                Status = OperationStatus.Error,
                StatusMessage = otherResult.StatusMessage,
                StatusDetails = otherResult.StatusDetails
            };
        }

        protected static T CreateError<T>(string message, List<string> details = null)
            where T : OperationResultBase, new()
        {
            return new T()
            {
                Status = OperationStatus.Error,
                StatusMessage = message,
                StatusDetails = details
            };
        }

        protected static T CreateError<T>(Exception e, string additionalMessage = null)
            where T : OperationResultBase, new()
        {
            // For example, additionalMessage "Load failed" and e.Message "Timeout" give "Load
            // failed\r\nTimeout". StatusDetails stays null here.
            var message = additionalMessage == null ? e.Message : additionalMessage + "\r\n" + e.Message;

            return new T()
            {
                Status = OperationStatus.Error,
                StatusMessage = message
            };
        }
    }
}
