/*
 * Holds an IPrincipal together with a settable DateTime expiry.
 */
using System;
using System.Security.Principal;

namespace Melretro.CoreServices.Authentication
{
    class CachedCredential
    {
        public IPrincipal Principal { get; set; }
        public DateTime Expires { get; set; }
    }
}
