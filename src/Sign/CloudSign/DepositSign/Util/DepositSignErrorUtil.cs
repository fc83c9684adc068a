namespace FenreNia.Sign.CloudSign.DepositSign.Util
{
    internal static class DepositSignErrorUtil
    {
        /// <summary>
        /// The error codes of the sign server (errorCode of its answers).
        /// </summary>
        internal static string GetErrorCodeMessage(int errorCode)
        {
            switch (errorCode)
            {
                case 1: return "bad request";
                case 2: return "message not found";
                case 3: return "authentication";
                case 4: return "internal service error";
                case 5: return "decrypt/encrypt";
                case 6: return "authorization";
                case 7: return "bad certificate";
                default: return $"error code {errorCode}";
            }
        }
    }
}
