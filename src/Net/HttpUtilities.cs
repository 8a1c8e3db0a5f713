using System.Web;
using EPiServer.Framework;

namespace BrivoTra.Episerver.AdaptiveImages.Net
{
    /// <summary>
    /// Utilities to help with different HTTP tasks.
    /// NOTE! do not use any caching mechanism since it will most likely be affected by the current site and context,
    /// even if multiple sites are configured within the same solution.
    /// </summary>
    public static class HttpUtilities
    {
        /// <summary>
        /// Get the current domain and port, straight from the current request. This will, unlike many other features,
        /// respect X-Original-Host in order to handle SSL. Protocol and Path will not be included, and the port only when it is not 80 or 443.
        /// </summary>
        /// <param name="request">HttpRequestBase if null then default HttpContext.Current.Request is used which may not be the optimal one.</param>
        /// <returns>Like domain.example or domain.example:89</returns>
        public static string GetDomainAndPort(HttpRequestBase request = null)
        {
            if (request == null)
            {
                // HttpContext.Current is null outside a request, so calling without a request
                // there fails.
                request = new HttpRequestWrapper(HttpContext.Current.Request);
            }

            // The header wins over the request URL and is returned as sent, including any port it
            // carries.
            if (request.Headers["X-Original-Host"] != null)
            {
                return request.Headers["X-Original-Host"];
            }

            // Ports 80 and 443 are dropped whatever the scheme, so plain http on 443 also yields
            // the bare host.
            return request.Url.Port == 80 || request.Url.Port == 443
                ? request.Url.Host
                : $"{request.Url.Host}:{request.Url.Port}";
        }

        /// <summary>
        /// Get the current protocol (http or https) of the current request. This will, unlike other many other features,
        /// respect X-Forwarded-Proto in order to handle SSL.
        /// </summary>
        /// <param name="request">HttpRequestBase if null then default HttpContext.Current.Request is used which may not be the optimal one.</param>
        public static string GetProtocol(HttpRequestBase request = null)
        {
            if (request == null)
            {
                request = new HttpRequestWrapper(HttpContext.Current.Request);
            }

            // The forwarded value is returned unchanged, so its casing and content come from the
            // proxy.
            if (request.Headers["X-Forwarded-Proto"] != null)
            {
                return request.Headers["X-Forwarded-Proto"];
            }
            // Without the header, the scheme reflects only the connection to this server.
            return request.IsSecureConnection ? "https" : "http";
        }
    }
}
