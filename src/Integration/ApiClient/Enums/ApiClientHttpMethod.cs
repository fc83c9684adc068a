namespace FenreNia.Integration.ApiClient.Enums
{
    public enum ApiClientHttpMethod
    {
        GET,
        POST,
        PUT,
        PATCH,
        DELETE
    }

    public static class ApiClientHttpMethodUtil
    {
        /// <summary>
        /// GET is the only method without a request body. DELETE is treated as having content.
        /// </summary>
        public static bool HasContent(this ApiClientHttpMethod method)
        {
            return method == ApiClientHttpMethod.POST || method == ApiClientHttpMethod.PUT || method == ApiClientHttpMethod.PATCH || method == ApiClientHttpMethod.DELETE;
        }
    }
}
