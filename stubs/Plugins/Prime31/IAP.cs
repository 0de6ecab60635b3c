// Stand-in for Prime31's cross-platform IAP combo (IAP, IAPProduct): unpaid by default (no product data: null, purchases fail); a test sets IAP.StandInPays and IAP.StandInProducts.
using System;
using System.Collections.Generic;
using Prime31;

public class IAPProduct
{
    public string productId;
    public string title;
    public string price;
    public string description;
}

public static class IAP
{
    public static bool StandInPays;
    public static List<IAPProduct> StandInProducts = new List<IAPProduct>();
    public static List<string> Purchases = new List<string>();
    public static string PublicKey;

    public static void init(string androidPublicKey)
    {
        PublicKey = androidPublicKey;
    }

    /// <summary>
    /// The iosProductIdentifiers argument is ignored: products are matched only against
    /// androidSkus, whatever the platform.
    /// </summary>
    public static void requestProductData(string[] iosProductIdentifiers, string[] androidSkus, Action<List<IAPProduct>> completionHandler)
    {
        StandInRunner.Later(() => completionHandler(StandInPays
            ? StandInProducts.FindAll(p => Array.IndexOf(androidSkus, p.productId) >= 0)
            : null));
    }

    public static void purchaseConsumableProduct(string productId, Action<bool, string> completionHandler)
    {
        StandInRunner.Later(() =>
        {
            if (!StandInPays)
            {
                completionHandler(false, "Purchase failed: billing is unavailable");
                return;
            }
            Purchases.Add(productId);
            completionHandler(true, null);
        });
    }
}
