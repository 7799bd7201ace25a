// Stand-in for EasyMobile's InAppPurchasing (store billing) and its IAPProduct catalog entries.
// It initialises a frame after InitializePurchasing, owns nothing and answers every purchase as
// failed (no payment can be made here); a restore completes with nothing restored. Only a test may
// mark a product owned, with TestMarkOwned, which also lets the next purchase of it complete.
using System;
using System.Collections.Generic;
using StandIns;

namespace EasyMobile
{
    public enum IAPProductType
    {
        Consumable,
        NonConsumable,
        Subscription
    }

    /// <summary>One product of the store catalog.</summary>
    public class IAPProduct
    {
        public IAPProduct(string name, string id, IAPProductType type)
        {
            Name = name;
            Id = id;
            Type = type;
        }

        /// <summary>The name the game refers to the product by.</summary>
        public string Name { get; private set; }

        /// <summary>The store's product id.</summary>
        public string Id { get; private set; }

        public IAPProductType Type { get; private set; }
    }

    public static class InAppPurchasing
    {
        static InAppPurchasing()
        {
            LibraryState.Hook();
        }

        private const string IdPrefix = "com.cylezo.world.fixieshide.";

        // The game's catalog: coin packs by their shop names and the one-time special offer.
        private static readonly IAPProduct[] defaultCatalog = new IAPProduct[]
        {
            new IAPProduct("10 монет", IdPrefix + "golds_10", IAPProductType.Consumable),
            new IAPProduct("20 монет", IdPrefix + "golds_20", IAPProductType.Consumable),
            new IAPProduct("25 монет", IdPrefix + "golds_25", IAPProductType.Consumable),
            new IAPProduct("50 монет", IdPrefix + "golds_50", IAPProductType.Consumable),
            new IAPProduct("100 монет", IdPrefix + "golds_100", IAPProductType.Consumable),
            new IAPProduct("150 монет", IdPrefix + "golds_150", IAPProductType.Consumable),
            new IAPProduct("300 монет", IdPrefix + "golds_300", IAPProductType.Consumable),
            new IAPProduct("Выгодное предложение", IdPrefix + "special_offer", IAPProductType.NonConsumable),
        };

        private static List<IAPProduct> catalog = new List<IAPProduct>(defaultCatalog);
        private static readonly HashSet<string> owned = new HashSet<string>();
        private static readonly HashSet<string> willComplete = new HashSet<string>();
        private static bool initialized;
        private static bool initializing;

        public static event Action InitializeSucceeded;
        public static event Action<IAPProduct> PurchaseCompleted;
        public static event Action<IAPProduct> PurchaseFailed;
        public static event Action RestoreCompleted;
        public static event Action RestoreFailed;

        /// <summary>
        /// TESTS ONLY: marks the product (by name or id) owned and lets its next purchase complete.
        /// Nothing in the game or the start calls this.
        /// </summary>
        public static void TestMarkOwned(string productNameOrId)
        {
            IAPProduct product = GetIAPProductByName(productNameOrId) ?? GetIAPProductById(productNameOrId);
            string name = product != null ? product.Name : productNameOrId;
            owned.Add(name);
            willComplete.Add(name);
        }

        /// <summary>Connects to the store; InitializeSucceeded follows on the next frame.</summary>
        public static void InitializePurchasing()
        {
            if (initialized || initializing)
            {
                return;
            }
            initializing = true;
            NextFrame.Run(() =>
            {
                initializing = false;
                initialized = true;
                Console.WriteLine("[IAP] initialized, " + catalog.Count + " products");
                if (InitializeSucceeded != null)
                {
                    InitializeSucceeded();
                }
            });
        }

        public static bool IsInitialized()
        {
            return initialized;
        }

        public static IAPProduct[] GetAllIAPProducts()
        {
            return catalog.ToArray();
        }

        public static IAPProduct GetIAPProductByName(string productName)
        {
            return catalog.Find(p => p.Name == productName);
        }

        public static IAPProduct GetIAPProductById(string productId)
        {
            return catalog.Find(p => p.Id == productId);
        }

        public static bool IsProductOwned(string productName)
        {
            return productName != null && owned.Contains(productName);
        }

        public static void Purchase(string productName)
        {
            Purchase(GetIAPProductByName(productName), productName);
        }

        public static void PurchaseWithId(string productId)
        {
            Purchase(GetIAPProductById(productId), productId);
        }

        private static void Purchase(IAPProduct product, string asked)
        {
            bool completes = initialized && product != null && willComplete.Remove(product.Name);
            if (completes)
            {
                Console.WriteLine("[IAP] purchase of " + product.Name + " completed");
            }
            else
            {
                Console.WriteLine("[IAP] purchase of " + (product != null ? product.Name : asked) + " failed: not paid");
            }
            // The store answers after its payment dialog, never inside the call.
            NextFrame.Run(() =>
            {
                if (completes)
                {
                    if (PurchaseCompleted != null)
                    {
                        PurchaseCompleted(product);
                    }
                }
                else if (PurchaseFailed != null)
                {
                    PurchaseFailed(product);
                }
            });
        }

        /// <summary>Restores earlier non-consumable purchases: there are none, so it just completes.</summary>
        public static void RestorePurchases()
        {
            NextFrame.Run(() =>
            {
                if (!initialized)
                {
                    Console.WriteLine("[IAP] restore failed: not initialized");
                    if (RestoreFailed != null)
                    {
                        RestoreFailed();
                    }
                }
                else
                {
                    Console.WriteLine("[IAP] restore completed: nothing to restore");
                    if (RestoreCompleted != null)
                    {
                        RestoreCompleted();
                    }
                }
            });
        }

        /// <summary>Apple promotional purchases never arrive here, so there is nothing to continue.</summary>
        public static void ContinueApplePromotionalPurchases()
        {
        }

        internal static void ResetState()
        {
            catalog = new List<IAPProduct>(defaultCatalog);
            owned.Clear();
            willComplete.Clear();
            initialized = false;
            initializing = false;
            InitializeSucceeded = null;
            PurchaseCompleted = null;
            PurchaseFailed = null;
            RestoreCompleted = null;
            RestoreFailed = null;
        }
    }
}
