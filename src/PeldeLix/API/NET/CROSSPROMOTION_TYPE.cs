namespace PeldeLix.API.NET
{
    public enum CROSSPROMOTION_TYPE
    {
        BANNER,
        POPUP,
        HUB_FEATURE
    }
}
