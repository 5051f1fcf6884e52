using System;
using UnityEngine;

// The language buttons of the Settings scene.
public class ChooseLanguage : MonoBehaviour
{
    public static ChooseLanguage instance;

    // Raised after Locale.PlayerLanguage has changed
    public event Action OnApply;

    // The language of each button, by button index
    [SerializeField]
    private SystemLanguage[] languages;

    void Awake()
    {
        MakeInstance();
    }

    void MakeInstance()
    {
        if (instance == null)
        {
            instance = this;
        }
    }

    public void Apply(int languageIndex)
    {
        Locale.PlayerLanguage = languages[languageIndex];

        if (OnApply != null)
        {
            OnApply();
        }
    }
}
