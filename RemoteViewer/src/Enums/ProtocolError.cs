/*
 * Kinds of protocol failure carried by ProtocolException; UpdateRequest raises ProtocolError for
 * malformed data and DisabledByUser when the response id is 264.
 */
namespace RemoteViewer.Enums
{
    public enum ProtocolError
    {
        Timeout,
        InternalError,
        RemoteError,
        MaximumConnectionsExceeded,
        AirPlusConnected,
        ConnectionError,
        ProtocolError,
        InvalidProtocolVersionNumber,
        NewVersionAvailable,
        IncorrectCredentials,
        InsufficientRights,
        StreamReadTimeOut,
        DisabledByUser,
        NoInternetConnection
    };
}
