using System;

namespace BrileRo.Models
{
    public static class Constants
    {
        /// <summary>
        /// The user id of a device no user has signed in on yet.
        /// </summary>
        public static readonly Guid UserIdDefault = Guid.Empty;
    }
}
