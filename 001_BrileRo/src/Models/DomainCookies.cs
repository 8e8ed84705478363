/*
 * Pairs a domain's URI with the cookie collection kept for it.
 */
using System;
using System.Net;

namespace BrileRo.Models
{
    public class DomainCookies
    {
        public Uri Domain { get; set; }
        public CookieCollection CookieCollection { get; set; }
    }
}
