/*
 * Names the error codes that serve as keys in request and response error dictionaries; each
 * constant's text is the same as its name. ConnectionErrors groups five transport or server-side
 * codes, and IRPCResponse sorts every other code as a non-connection error. RPCError inherits from
 * this class, so it can use these names without a prefix.
 */
namespace telvelio.shared.RPC
{
    internal class ErrorCode
    {
        /// <summary>
        /// This is static readonly and is filled from the const values declared below it.
        /// Declaration order does not matter here, because const values are fixed at compile time.
        /// </summary>
        public static readonly string[] ConnectionErrors = { ErrorCode.ConnectionError, ErrorCode.BadRequest, ErrorCode.ServerError, ErrorCode.MaintenanceNotification, ErrorCode.RequestCanceled };

        public const string ConnectionError = "ConnectionError";
        public const string BadRequest = "BadRequest";
        public const string ServerError = "ServerError";
        public const string MaintenanceNotification = "MaintenanceNotification";
        public const string RequestCanceled = "RequestCanceled";

        /// <summary>
        /// These are validation codes. A check may store a detail value with each one, such as "2"
        /// or "31" for name length limits, "255" for descriptions, or an empty string.
        /// </summary>
        public const string NameToShortOrEmpty = "NameToShortOrEmpty";
        public const string NameToLong = "NameToLong";
        public const string NameInUse = "NameInUse";
        public const string NameInvalidCharacters = "NameInvalidCharacters";
        public const string EmailInvalid = "EmailInvalid";
        public const string EmailInUse = "EmailInUse";
        public const string EmailOrUserNotFound = "EmailOrUserNotFound";
        public const string ResetTokenMissmatch = "ResetTokenMissmatch";
        public const string IdentifierToShortOrEmpty = "IdentifierToShortOrEmpty";
        public const string IdentifierToLong = "IdentifierToLong";
        public const string IdentifierInUse = "IdentifierInUse";
        public const string IdentifierInvalidCharacters = "IdentifierInvalidCharacters";
        public const string PasswordToShortOrEmpty = "PasswordToShortOrEmpty";
        public const string PasswordToLong = "PasswordToLong";
        public const string PasswordInvalid = "PasswordInvalid";
        public const string DeviceSessionInvalid = "DeviceSessionInvalid";
        public const string UsernamePasswordMismatch = "UsernamePasswordMismatch";
        public const string UserSessionInvalid = "UserSessionInvalid";
        public const string NoPermission = "NoPermission";
        public const string FeedbackSpamProtection = "FeedbackSpamProtection";
        public const string OneFeedRequired = "OneFeedRequired";
        public const string PrefixToLong = "PrefixToLong";
        public const string DescriptionTooLong = "DescriptionTooLong";
        public const string UserNameOrEmailNotFound = "UserNameOrEmailNotFound";
        public const string UserAlreadyAdded = "UserAlreadyAdded";
        public const string CantRemoveYourself = "CantRemoveYourself";
        public const string CantChangeOwnRole = "CantChangeOwnRole";
        public const string SearchQueryTooLong = "SearchQueryTooLong";
        public const string TickerNotFound = "TickerNotFound";
        public const string FeedNotFound = "FeedNotFound";
        public const string MessageNotFound = "MessageNotFound";
        public const string MissingParameter = "MissingParameter";
        public const string InvalidUserTokenOrFeedName = "InvalidUserTokenOrFeedName";
        public const string AlreadyVoted = "AlreadyVoted";
        public const string InvalidImage = "InvalidImage";
    }
}
