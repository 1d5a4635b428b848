/*
 * An enum of law types with a single value, FIRST_LAW.
 */
namespace PeldeLix.Module.PatternSpawner
{
    public enum LAW_TYPE
    {
        FIRST_LAW
    }
}
