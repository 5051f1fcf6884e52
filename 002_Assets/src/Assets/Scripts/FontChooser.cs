/*
 * Sets the font of the Text on the same object from the player's language, and sets it again
 * whenever ChooseLanguage raises OnApply, subscribing while enabled and unsubscribing on disable.
 */
using UnityEngine;
using UnityEngine.UI;

public class FontChooser : MonoBehaviour
{
    [SerializeField]
    Font[] fonts;
    Text text;

    private void Awake()
    {
    }
    void Start()
    {
        text = GetComponent<Text>();
        if (ChooseLanguage.instance != null)
        {
            ChooseLanguage.instance.OnApply += SelectFont;
        }
        SelectFont();
    }

    // Start subscribes once; a re-enabled text subscribes again and catches up with the language
    private void OnEnable()
    {
        // On the first enable, OnEnable runs before Start, so text is still null and this is
        // skipped, which keeps Start's subscription from being added twice.
        if (text != null && ChooseLanguage.instance != null)
        {
            ChooseLanguage.instance.OnApply += SelectFont;
            SelectFont();
        }
    }

    public void SelectFont()
    {
        // These five languages get fonts[0] and every other language gets fonts[1], so the array
        // needs at least two entries.
        if (Locale.PlayerLanguage == SystemLanguage.Spanish ||
            Locale.PlayerLanguage == SystemLanguage.Portuguese ||
            Locale.PlayerLanguage == SystemLanguage.French ||
            Locale.PlayerLanguage == SystemLanguage.Turkish ||
            Locale.PlayerLanguage == SystemLanguage.German)
        {
            text.font = fonts[0];
        }
        else
        {
            text.font = fonts[1];
        }
    }

    private void OnDisable()
    {
        if (ChooseLanguage.instance != null)
        {
            ChooseLanguage.instance.OnApply -= SelectFont;
        }
    }
}
