namespace PeldeLix.API.NET
{
    public enum TRANSACTION_TYPE
    {
        PRODUCT_COINS,
        PRODUCT_PREMIUM
    }
}
