namespace PeldeLix.API.NET
{
    public enum ERROR_STATUS
    {
        NETWORK_ERROR,
        UNKNOWN_ERROR
    }
}
