/*
 * Ways an API client can authenticate its requests.
 */
namespace FenreNia.Integration.ApiClient.Enums
{
    public enum ApiClientAuthenticationType
    {
        None = 0,
        BasicHttp = 1,
        Token = 2
    }
}
