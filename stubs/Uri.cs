// Stand-in for the URL type of the Duplicati.Library.Utility library, which no registry here
// serves: parses scheme://host[:port]/path?query and writes it back the same way.
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Web;

namespace Duplicati.Library.Utility
{
    public class Uri
    {
        public string Scheme { get; }
        public string Host { get; }
        /// <summary>
        /// The path after the host, without its leading '/'.
        /// </summary>
        public string Path { get; }
        /// <summary>
        /// -1 when the URL names no port.
        /// </summary>
        public int Port { get; }
        private readonly string _userInfo;
        /// <summary>
        /// The user name and password before the host, decoded; null when the URL names none.
        /// </summary>
        public string Username => _userInfo == null ? null : HttpUtility.UrlDecode(_userInfo.Split(':')[0]);
        public string Password => _userInfo == null || !_userInfo.Contains(':') ? null : HttpUtility.UrlDecode(_userInfo.Substring(_userInfo.IndexOf(':') + 1));

        /// <summary>
        /// Parsed once from the query; changes made to it are kept.
        /// </summary>
        public NameValueCollection QueryParameters { get; }

        public Uri(string url)
        {
            var schemeEnd = url.IndexOf("://", StringComparison.Ordinal);
            if (schemeEnd <= 0)
                throw new ArgumentException($"'{url}' is not a URL.", nameof(url));
            Scheme = url.Substring(0, schemeEnd);

            var rest = url.Substring(schemeEnd + 3);
            var queryStart = rest.IndexOf('?');
            var query = queryStart < 0 ? "" : rest.Substring(queryStart + 1);
            rest = queryStart < 0 ? rest : rest.Substring(0, queryStart);

            var pathStart = rest.IndexOf('/');
            var authority = pathStart < 0 ? rest : rest.Substring(0, pathStart);
            Path = pathStart < 0 ? "" : rest.Substring(pathStart + 1);

            var at = authority.LastIndexOf('@');
            _userInfo = at < 0 ? null : authority.Substring(0, at);
            authority = authority.Substring(at + 1);

            var colon = authority.LastIndexOf(':');
            Port = colon >= 0 && int.TryParse(authority.Substring(colon + 1), out var port) ? port : -1;
            Host = Port >= 0 ? authority.Substring(0, colon) : authority;

            QueryParameters = HttpUtility.ParseQueryString(query);
        }

        public Uri(string scheme, string host, string path, string query, string username, string password, int port)
            : this($"{scheme}://{(username == null ? "" : HttpUtility.UrlEncode(username) + (password == null ? "" : ":" + HttpUtility.UrlEncode(password)) + "@")}{host}{(port >= 0 ? ":" + port : "")}/{path}{(string.IsNullOrEmpty(query) ? "" : "?" + query)}")
        {
        }

        public static string BuildUriQuery(NameValueCollection parameters, string separator)
            => string.Join(separator, parameters.AllKeys.Select(k => System.Uri.EscapeDataString(k) + "=" + System.Uri.EscapeDataString(parameters[k] ?? "")));

        public override string ToString()
        {
            var query = BuildUriQuery(QueryParameters, "&");
            return $"{Scheme}://{(_userInfo == null ? "" : _userInfo + "@")}{Host}{(Port >= 0 ? ":" + Port : "")}/{Path}{(query.Length == 0 ? "" : "?" + query)}";
        }
    }
}
