namespace FenreNia.Integration.ApiClient.Enums
{
    public enum ApiClientHttpMethod
    {
        /// <summary>
        /// Numeric values are explicit, so reordering members keeps the stored numbers.
        /// </summary>
        GET = 0,
        POST = 1,
        PUT = 2,
        PATCH = 3,
        DELETE = 4
    }
}
