// Stand-in for the Tenjin attribution SDK: connections and transactions are reported on stderr.
using System;
using System.Globalization;

public static class Tenjin
{
    public static BaseTenjin getInstance(string apiKey)
    {
        return new BaseTenjin(apiKey);
    }
}

public class BaseTenjin
{
    private readonly string apiKey;

    internal BaseTenjin(string apiKey) { this.apiKey = apiKey; }

    public void Connect()
    {
        Console.Error.WriteLine("[tenjin] connect " + apiKey);
    }

    public void Transaction(string productId, string currencyCode, int quantity, double unitPrice, string transactionId, string receipt, string signature)
    {
        // Receipt and signature are ignored here, while Tenjin's SDK sends them with the
        // transaction.
        Console.Error.WriteLine("[tenjin] transaction " + productId + " x" + quantity + " "
            + unitPrice.ToString(CultureInfo.InvariantCulture) + " " + currencyCode + " " + transactionId);
    }
}
