/*
 * Turns an object's public properties into a URL query string for Client's GET and DELETE
 * requests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Web;

namespace Beldezo.Net.Client.Http {
    internal static class ObjectExt {
        /// <summary>
        /// Skips null values, lowercases names and URL-encodes both sides, so UniqueId = "a b"
        /// becomes uniqueid=a+b.
        /// </summary>
        public static string ToQueryString(this object o) => string.Join("&", o.ToPropertyDictionary().Where(e => e.Value != null).Select(e => $"{HttpUtility.UrlEncode(e.Key.ToLowerInvariant())}={HttpUtility.UrlEncode(e.Value.ToString())}"));

        /// <summary>
        /// Properties marked IgnoreDataMember are excluded from the query.
        /// </summary>
        static Dictionary<string, object> ToPropertyDictionary(this object o) => o.GetType().GetProperties().Where(p => !Attribute.IsDefined(p, typeof(IgnoreDataMemberAttribute))).ToDictionary(p => p.Name, p => p.GetValue(o));
    }
}
