/*
 * Sells the cars listed in carsSO, a magnet and a shield through Unity IAP, and records each
 * purchase in PlayerPrefs. One integer index covers every product: 0 to carsSO.Length - 1 are
 * cars, then the magnet, then the shield. GetProductId turns an index into a store id, and
 * GetIndex reverses it by scanning. Start registers all products as non-consumable, and
 * OnInitialized stores the controller. Until then, BuyVehicle only logs, and the price getters
 * return empty strings. ProcessPurchase sets the item's unlock flag and "Have Purchase", raises
 * OnRefreshButton, and completes the transaction.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;

// In-app purchases: the cars, the magnet and the shield, in the garage's panel order. Lives across scenes.
public class IAPManager : MonoBehaviour, IStoreListener
{
    public static IAPManager instance;

    // Raised after a purchase, so the garage refreshes its buttons
    public event Action OnRefreshButton;

    [SerializeField]
    private LevelSettings[] carsSO;
    [SerializeField]
    private float magnetPrice = 1.99f;
    [SerializeField]
    private float shieldPrice = 1.99f;

    private const string magnetProductId = "magnet";
    private const string shieldProductId = "shield";

    private IStoreController storeController;
    private IExtensionProvider storeExtensions;

    void Awake()
    {
        MakeSingleton();
    }

    void MakeSingleton()
    {
        if (instance == null)
        {
            instance = this;
            // The first instance survives scene loads; any later copy destroys itself at once, so
            // instance always stays the first one.
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            DestroyImmediate(gameObject);
        }
    }

    void Start()
    {
        // Skips re-registering products when a controller is already held.
        if (storeController == null)
        {
            InitializePurchasing();
        }
    }

    void InitializePurchasing()
    {
        ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        for (int i = 0; i < carsSO.Length; i++)
        {
            // A car's product id is built from its name, and its float price is cast to decimal
            // for the store catalogue.
            builder.AddProduct(GetProductId(i), ProductType.NonConsumable, (decimal)carsSO[i].price);
        }

        builder.AddProduct(magnetProductId, ProductType.NonConsumable, (decimal)magnetPrice);
        builder.AddProduct(shieldProductId, ProductType.NonConsumable, (decimal)shieldPrice);

        // Initialization finishes later, through the OnInitialized or OnInitializeFailed callback
        // on this listener; storeController stays null until then.
        UnityPurchasing.Initialize(this, builder);
    }

    bool IsInitialized()
    {
        return storeController != null;
    }

    // index: a car index, then carsSO.Length = magnet, carsSO.Length + 1 = shield
    public void BuyVehicle(int index)
    {
        string productId = GetProductId(index);

        if (!IsInitialized())
        {
            Debug.Log("BuyVehicle failed: the store is not initialized");
            return;
        }

        // A null id means an index past the shield; WithID returns null for an id the store did
        // not load.
        if (productId == null || storeController.products.WithID(productId) == null)
        {
            Debug.Log("BuyVehicle failed: no product for index " + index);
            return;
        }

        storeController.InitiatePurchase(productId);
    }

    public string GetLocalizedPrice(int index)
    {
        Product product = GetProduct(index);

        return product != null ? product.metadata.localizedPriceString : string.Empty;
    }

    public string GetLocalizedCurrency(int index)
    {
        Product product = GetProduct(index);

        return product != null ? product.metadata.isoCurrencyCode : string.Empty;
    }

    Product GetProduct(int index)
    {
        string productId = GetProductId(index);

        if (!IsInitialized() || productId == null)
        {
            return null;
        }

        return storeController.products.WithID(productId);
    }

    string GetProductId(int index)
    {
        if (index >= 0 && index < carsSO.Length)
        {
            // For example, a carName of "Big Rig" gives "car_big_rig". The same rule runs at
            // registration and lookup, so ids match.
            return "car_" + carsSO[index].carName.ToLowerInvariant().Replace(' ', '_');
        }

        if (index == carsSO.Length)
        {
            return magnetProductId;
        }

        if (index == carsSO.Length + 1)
        {
            return shieldProductId;
        }

        return null;
    }

    int GetIndex(string productId)
    {
        // Goes two past the cars so the magnet and shield ids are found too; the first matching
        // index wins.
        for (int i = 0; i < carsSO.Length + 2; i++)
        {
            if (GetProductId(i) == productId)
            {
                return i;
            }
        }

        return -1;
    }

    // ---------- IStoreListener ----------

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        storeController = controller;
        storeExtensions = extensions;
    }

    public void OnInitializeFailed(InitializationFailureReason reason)
    {
        Debug.Log("Store initialization failed: " + reason);
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        string productId = e.purchasedProduct.definition.id;
        int index = GetIndex(productId);

        if (index < 0)
        {
            Debug.Log("Purchase of an unknown product: " + productId);
            // Unknown products are still completed, so the store does not keep sending them back.
            return PurchaseProcessingResult.Complete;
        }

        if (index < carsSO.Length)
        {
            // The key has no separator, e.g. carName "Rocket" gives "Car UnlockRocket".
            PlayerPrefs.SetInt("Car Unlock" + carsSO[index].carName, 1);
        }
        else if (index == carsSO.Length)
        {
            PlayerPrefs.SetInt("Has Magnet", 1);
        }
        else
        {
            PlayerPrefs.SetInt("Has Shield", 1);
        }

        PlayerPrefs.SetInt("Have Purchase", 1);
        Debug.Log("Purchased: " + productId);

        if (OnRefreshButton != null)
        {
            OnRefreshButton();
        }

        // Complete tells the store the item was delivered, so the transaction is not replayed on
        // the next launch.
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
    {
        string productId = product != null && product.definition != null ? product.definition.id : "an unknown product";

        Debug.Log("Purchase of " + productId + " declined: " + reason);
    }
}
