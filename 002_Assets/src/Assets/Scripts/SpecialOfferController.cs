using UnityEngine;

// Decides when the special offer is shown. Lives across scenes.
public class SpecialOfferController : MonoBehaviour
{
    public static SpecialOfferController instance;

    // Chance (%) that the offer pops up after a race where it may
    [SerializeField]
    [Range(0, 100)]
    private int offerChance = 30;

    private bool isInternetConnected;
    private bool isOfferAvailable;

    void Awake()
    {
        MakeSingleton();
    }

    void MakeSingleton()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            DestroyImmediate(gameObject);
        }
    }

    public void SetIsInternetConnected(bool isConnected)
    {
        isInternetConnected = isConnected;
    }

    // Refreshes the offer's state: it can be bought only online and while nothing has been purchased
    public void ButtonChecker()
    {
        isOfferAvailable = isInternetConnected && PlayerPrefs.GetInt("Have Purchase") != 1;
    }

    // Whether the offer panel pops up after this race
    public bool GetIsRandomOffer()
    {
        ButtonChecker();

        if (!isOfferAvailable)
        {
            return false;
        }

        return Random.Range(0, 100) < offerChance;
    }
}
