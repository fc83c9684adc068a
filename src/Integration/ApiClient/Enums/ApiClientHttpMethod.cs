/*
 * Defines the HTTP verbs the API client uses, and a check for which of them send a request body.
 */
namespace FenreNia.Integration.ApiClient.Enums
{
    public enum ApiClientHttpMethod
    {
        GET = 0,
        POST = 1,
        PUT = 2,
        PATCH = 3,
        DELETE = 4
    }

    public static class ApiClientHttpMethodUtil
    {
        public static bool HasContent(this ApiClientHttpMethod method)
        {
            // Only GET returns false among the declared members, and any value cast from an
            // undeclared number also returns false.
            return method == ApiClientHttpMethod.POST || method == ApiClientHttpMethod.PUT || method == ApiClientHttpMethod.PATCH || method == ApiClientHttpMethod.DELETE;
        }
    }
}
