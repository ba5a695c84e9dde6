/*
 * Connects the game to Unity IAP. It registers a fixed catalogue of product ids, builds a shop
 * entry for each listed product once the store initializes, and credits purchases. Coin and gem
 * products add their amount to the user's Gold or Diamond currency, while the remove-ads product
 * sets the purchased flag and refreshes advertising. The store controller and extension provider
 * are static, so initialization runs once and later instances reuse it. Buying and restoring only
 * log a failure until OnInitialized has stored both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using static UserData;
using Random = UnityEngine.Random;


public class InAppPurchase : MonoBehaviour, IStoreListener
{
    public class ShopItem
    {
        public enum ItemType
        {
            Coin,
            Gem
        }
        public string Id;
        public int Value;
    }

    static IStoreController m_StoreController; 
    static IExtensionProvider m_StoreExtensionProvider;
    /// <summary>
    /// Maps each store product id to the currency amount it grants. Remove-ads grants 0, which is
    /// how ProcessPurchase tells it apart. Shop entries pick keys by their position in this
    /// dictionary's enumeration.
    /// </summary>
    private static Dictionary<string, int> ProductIds = new Dictionary<string, int>()
    {
        { "p2r3100coins", 3100 },
        { "p2r6800coins", 6800 },
        { "p2r16300coins", 16300 },
        { "p2r34500coins", 34500 },
        { "p2r85000coins", 85000 },
        { "p2r200gems", 200 },
        { "p2r550gems", 550 },
        { "p2r2300gems", 2300 },
        { "p2r7500gems", 7500 },
        { "p2r20000gems", 20000 },
        { "p2r16000coins", 16000 },
        { "p2r125gems", 125 },
        { "p2rremoveads", 0 },
    };


    /// <summary>
    /// Positions within the shop range whose entries get a sale badge.
    /// </summary>
    public static List<int> OnSale = new List<int>()
    {
        3,
        6,
    };

    /// <summary>
    /// Inclusive first and last positions of the ProductIds keys listed in the shop, which gives
    /// ten entries.
    /// </summary>
    static int[] ShopRange = new int[] { 0, 9 };

    /// <summary>
    /// ISO codes mapped to a symbol shown in place of the code; any other code is printed as is.
    /// </summary>
    private Dictionary<string, string> CurrencyIcons = new Dictionary<string, string>()
    {
        { "USD", "$" },
        { "EURO", "?"}
    };

    /// <summary>
    /// The static controller outlives this instance, so hiding the restore button and initializing
    /// happen only while no controller has been stored.
    /// </summary>
    private void Start()
    {
        if (m_StoreController == null)
        {
            ScreenManager.Instance.RestorePurchases.SetActive(false);
            InitializePurchasing();
        }

        ScreenManager.Instance.RemoveAdsAnimator.GetComponentInChildren<Button>().onClick.AddListener(() =>
        {
            BuyProductID("p2rremoveads");
        });
    }
    
    public void InitializePurchasing()
    {
        if (IsInitialized())
            return;


        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        // Every product, including remove-ads, is registered as consumable.
        for (int i = 0; i < ProductIds.Count; i++)
            builder.AddProduct(ProductIds.Keys.ElementAt(i), ProductType.Consumable);


        // The result arrives later through OnInitialized or OnInitializeFailed.
        UnityPurchasing.Initialize(this, builder);
    }


    private static bool IsInitialized()
    {
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }

    /// <summary>
    /// Unknown or unavailable ids are ignored without a message; the outcome of a started purchase
    /// comes back through ProcessPurchase or OnPurchaseFailed.
    /// </summary>
    public static void BuyProductID(string productId)
    {
        if (IsInitialized())
        {
            Product product = m_StoreController.products.WithID(productId);

            if (product != null && product.availableToPurchase)
                m_StoreController.InitiatePurchase(product);
        }
        else
            Debug.Log("BuyProductID FAIL. Not initialized.");
    }

    /// <summary>
    /// Restores only the remove-ads entitlement, recognised by a receipt on that product.
    /// </summary>
    public void RestorePurchases()
    {
        if (!IsInitialized())
        {
            Debug.Log("RestorePurchases FAIL. Not initialized.");
            return;
        }

        if (Application.platform == RuntimePlatform.IPhonePlayer ||
            Application.platform == RuntimePlatform.OSXPlayer)
        {
            Debug.Log("RestorePurchases started ...");

            var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
           

            // The callback checks receipts only after Apple has replayed the transactions.
            apple.RestoreTransactions(result =>
            { 
                Debug.Log("RestorePurchases: " + result + ". If no further messages, no purchases available to restore.");

                if (m_StoreController.products.all.ToList().Find(x => x.definition.id == "p2rremoveads" && x.hasReceipt) != null)
                {
                    UserData.User.HasPurchasedTheGame = true;
                    Advertisements.Instance.Updater();
                    ScreenManager.Instance.RemoveAdsAnimator.gameObject.SetActive(false);
                }
            });
        }
        else
        {
            Debug.Log("RestorePurchases: If no further messages, no purchases available to restore.");
            // On other platforms, the check runs immediately against receipts the store already
            // reports.
            if (m_StoreController.products.all.ToList().Find(x => x.definition.id == "p2rremoveads" && x.hasReceipt) != null)
            {
                UserData.User.HasPurchasedTheGame = true;
                Advertisements.Instance.Updater();
                ScreenManager.Instance.RemoveAdsAnimator.gameObject.SetActive(false);
            }

            Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
        }
    }


    private static string
    kProductNameAppleSubscription = "com.unity3d.subscription.new",
    kProductNameGooglePlaySubscription = "com.unity3d.subscription.original";
    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        Debug.Log("InAppPurchase: OnInitialized: PASS");

        // The restore button is shown only on iOS and macOS players.
        ScreenManager.Instance.RestorePurchases.SetActive(Application.platform == RuntimePlatform.IPhonePlayer ||
                                                          Application.platform == RuntimePlatform.OSXPlayer);
        
        // Stored before the shop loop because SetPriceOfItem reads m_StoreController.
        m_StoreController = controller;
        m_StoreExtensionProvider = extensions;

        // The holder's first child is the template cloned for every entry.
        var _item = ScreenManager.Instance.ShopHolder.GetChild(0);
        for (int i = ShopRange[0]; i <= ShopRange[1]; i++)
        {
            // id is declared inside the loop body, so each button's lambda captures its own
            // product.
            var id = ProductIds.Keys.ElementAt(i);
            // Whether an entry is coins or gems is decided by whether its id contains "coins".
            var isCoin = id.Contains("coins");

            Transform obj = Instantiate(_item, ScreenManager.Instance.ShopHolder);
            obj.name = id;
            obj.Find("coin").gameObject.SetActive(isCoin);
            obj.Find("gem").gameObject.SetActive(!isCoin);
            obj.Find("sale").gameObject.SetActive(OnSale.Contains(i));
            obj.Find("Text").GetComponent<Text>().text = "x" + ProductIds[id];
            obj.gameObject.SetActive(true);

            obj.Find("button").GetComponent<Button>().onClick.AddListener(() =>
            {
                BuyProductID(id);
            });

            SetPriceOfItem(obj);
        }

    }

    /// <summary>
    /// Looks the product up by the entry's name, which was set to its id, and writes the symbol or
    /// ISO code followed by the localized price; for example, USD 0.99 becomes $0.99. If the lookup
    /// returns null, the resulting exception is caught and the label reads "not available".
    /// </summary>
    public void SetPriceOfItem(Transform _item)
    {
        try
        {
            var product = m_StoreController.products.all.ToList().Find(x => x.definition.id == _item.name);
            _item.Find("button").GetComponentInChildren<Text>(true).text = (CurrencyIcons.ContainsKey(product.metadata.isoCurrencyCode) ? CurrencyIcons[product.metadata.isoCurrencyCode] : product.metadata.isoCurrencyCode) + product.metadata.localizedPrice.ToString();
        }
        catch
        { 
            _item.Find("button").GetComponentInChildren<Text>(true).text = "not available";
        }
    }
    
    public void OnInitializeFailed(InitializationFailureReason error)
    {
        // Purchasing has failed to initialize. Check InitializationFailureReason for more information.
    }

    /// <summary>
    /// Returning Complete tells the store the purchase is finished.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        var productId = args.purchasedProduct.definition.id;
        // Looks up the grant amount; for example, p2r550gems gives 550.
        int value = ProductIds[productId];

        if (value > 0) //COINS & GEMS
        {
            // Ids containing "coins" credit Gold; all others credit Diamond.
            CurrencyTypes type = productId.Contains("coins") ? CurrencyTypes.Gold : CurrencyTypes.Diamond;
            User.AddCurrency(type, value); //COIN = 0 // GEM = 1
        }
        else if (productId == "p2rremoveads")
        {
            // The flag is saved right away so the ad removal persists.
            UserData.User.HasPurchasedTheGame = true;
            Advertisements.Instance.Updater();
            ScreenManager.Instance.RemoveAdsAnimator.gameObject.SetActive(false);
            UserData.User.Save();
        }

        Debug.Log("Purchased: " + args.purchasedProduct.definition.id);

        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
    }
}
