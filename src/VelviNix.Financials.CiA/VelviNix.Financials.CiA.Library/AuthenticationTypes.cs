using System;

namespace PriraTor.Connectors.VelviNix.Financials.Library
{
    /// <summary>
    /// The ways of signing in to VelviNix Financials CiA.
    /// </summary>
    public static class AuthenticationTypes
    {
        public enum Options
        {
            Login,
            OAuth,
        }

        public static readonly string[] AUTHENTICATION_TYPES = Enum.GetNames(typeof(Options));

        /// <summary>
        /// Parse a setting value; empty or unknown means Login.
        /// </summary>
        public static Options Parse(string value)
        {
            return Enum.TryParse(value, true, out Options option) && Enum.IsDefined(typeof(Options), option) ? option : Options.Login;
        }
    }
}
