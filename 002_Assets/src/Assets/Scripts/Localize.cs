using UnityEngine;
using UnityEngine.UI;

// Sets the Text beside it to the string of localizationKey in the player's language.
public class Localize : MonoBehaviour
{
    public string localizationKey;

    private Text text;
    private bool isStarted;

    void Start()
    {
        isStarted = true;
        Subscribe();
        UpdateLocale();
    }

    // The text is not re-applied here: callers read the text after activating it
    void OnEnable()
    {
        if (isStarted)
        {
            Subscribe();
        }
    }

    void OnDisable()
    {
        if (ChooseLanguage.instance != null)
        {
            ChooseLanguage.instance.OnApply -= UpdateLocale;
        }
    }

    void Subscribe()
    {
        if (ChooseLanguage.instance != null)
        {
            ChooseLanguage.instance.OnApply -= UpdateLocale;
            ChooseLanguage.instance.OnApply += UpdateLocale;
        }
    }

    // An empty key leaves the text as it is (the caller writes it)
    public void UpdateLocale()
    {
        if (string.IsNullOrEmpty(localizationKey))
        {
            return;
        }

        if (text == null)
        {
            text = GetComponent<Text>();
        }

        if (text != null)
        {
            text.text = Locale.Get(localizationKey);
        }
    }
}
