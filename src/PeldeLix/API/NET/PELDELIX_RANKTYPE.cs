namespace PeldeLix.API.NET
{
    public enum PELDELIX_RANKTYPE
    {
        GLOBAL,
        FRIENDS,
        MIXED
    }
}
