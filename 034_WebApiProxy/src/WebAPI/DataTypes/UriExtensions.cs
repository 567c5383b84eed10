/*
 * Extends Uri with Append, which joins path segments onto a base address with exactly one slash
 * between each pair.
 */
using System;
using System.Linq;

namespace Add.SIMS.WebApi.Interface
{
    public static class UriExtensions
    {
        public static Uri Append(this Uri uri, params string[] paths)
        {
            return new Uri(
                paths.Aggregate(uri.AbsoluteUri,
                    (current, path) => String.Format("{0}/{1}",
                        current.TrimEnd('/'),
                        path.TrimStart('/'))));
        }
    }
}
