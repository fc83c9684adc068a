/*
 * Fixed cloud-signing limits: batch size cap, delay between status polls, and total polling
 * window.
 */
namespace FenreNia.Sign.CloudSign
{
    public static class CloudSignConstants
    {
        public const string DefaultDataDescription = "TelreRo Signer";
        public const int MultiSignMaxDatasCount = 250;
        public const short CheckDelayMs = 1000; // ms
        public const long StatusCheckDurationTicks = 3000000000; // ticks = 300 sec
    }
}
