using System;

namespace telvelio.system
{
    /// <summary>
    /// Error types a failed query records in RPCError.ErrorType.
    /// </summary>
    internal static class JsonQueryErrorTypes
    {
        public const string cnnr = "cnnr";   // cannot connect / resolve
        public const string shdnd = "shdnd"; // server shut down for maintenance
        public const string nrrsp = "nrrsp"; // no response
        public const string badr = "badr";   // bad response
    }

    /// <summary>
    /// Error codes a failed query records in RPCError.Code.
    /// </summary>
    internal static class Exceptions
    {
        public const int CannotResolveRequest = 10;
        public const int CannotReceiveAnswer = 11;
        public const int MaintenanceMode = 13;
    }

    internal class JsonQueryException : Exception
    {
        public int StatusCode { get; private set; }

        public JsonQueryException(int statusCode, string message) : base(message ?? "HTTP status " + statusCode)
        {
            StatusCode = statusCode;
        }

        /// <summary>
        /// The exception for an HTTP answer that carries no packed data; a 503 is the server's
        /// maintenance mode when serviceUnavailableIsMaintenance is set.
        /// </summary>
        public static Exception GetHttpException(int statusCode, string message, bool serviceUnavailableIsMaintenance)
        {
            if (statusCode == 503 && serviceUnavailableIsMaintenance)
                return new MaintenanceModeException(message);
            return new JsonQueryException(statusCode, message);
        }
    }

    internal class MaintenanceModeException : Exception
    {
        public MaintenanceModeException(string message) : base(message ?? "Maintenance mode")
        {
        }
    }
}
