namespace SelleVan.Utilities.ExternalFunction
{
    /// <summary>
    /// The point where the host program registers its external functions at start-up. While none
    /// is registered, logging goes to the log file and the licence queries answer for themselves.
    /// </summary>
    public static class Router
    {
        public static IExternalFunctionManager ExternalFunctionManager { get; set; }
    }
}
