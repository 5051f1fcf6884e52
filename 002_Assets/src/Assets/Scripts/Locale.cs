/*
 * Holds the game's UI strings in English and Spanish, keyed by short ids, and picks the table for
 * the player's language. PlayerLanguage reads a SystemLanguage saved as an int in PlayerPrefs,
 * falling back to the device language. Get looks a key up in that language's table, then in
 * English, then gives back the key. Every string is therefore resolved at call time, so a language
 * change shows up on the next Get.
 */
using System.Collections.Generic;
using UnityEngine;

// The UI language and the game's strings in each language.
public static class Locale
{
    /// <summary>
    /// PlayerPrefs key holding the int value of the chosen SystemLanguage.
    /// </summary>
    private const string languageKey = "Language";

    // Strings with AAA get the quest's target amount put in by GameManager
    private static readonly Dictionary<string, string> english = new Dictionary<string, string>
    {
        { "common", "Common" },
        { "rare", "Rare" },
        { "epic", "Epic" },
        { "powerUps", "Power-ups" },
        { "magnet", "Magnet" },
        { "shield", "Shield" },
        { "buy", "Buy" },
        { "tryNow", "Try now" },
        { "adsCars", "Ads" },
        { "ball", "Balls" },
        { "score", "Scores" },
        { "turn360", "360 turns" },
        { "walltaps", "Wall taps" },
        { "getScores", "Get AAA scores" },
        { "hitBalls", "Hit AAA balls" },
        { "make360", "Make AAA 360 turns" },
        { "makeWalltaps", "Make AAA wall taps" },
        { "watchAds", "Watch AAA ads" },
        { "watchAnAd", "Watch an ad" },
        { "perfect", "Perfect!" },
        { "tryAgain", "Try again later!" },
        { "walltapZone", "Wall Tap Zone!" },
        { "tutorial1", "Tap left or right to avoid obstacles and fences" },
        { "tutorial2", "Collect 360 power-ups to gain more scores" },
        { "tutorial3", "Wall Tap zones give you extra points as well" },
        { "tutorialZombie", "Smash 30 zombies to remove obstacles and receive more coins!" },
        { "settings", "Settings" },
        { "graphics", "Graphics" },
        { "language", "Language" }
    };

    /// <summary>
    /// Any key missing from this table falls through to the English text in Get.
    /// </summary>
    private static readonly Dictionary<string, string> spanish = new Dictionary<string, string>
    {
        { "common", "Común" },
        { "rare", "Raro" },
        { "epic", "Épico" },
        { "powerUps", "Potenciadores" },
        { "magnet", "Imán" },
        { "shield", "Escudo" },
        { "buy", "Comprar" },
        { "tryNow", "Pruébalo ya" },
        { "adsCars", "Anuncios" },
        { "ball", "Pelotas" },
        { "score", "Puntos" },
        { "turn360", "Giros de 360" },
        { "walltaps", "Toques de pared" },
        { "getScores", "Consigue AAA puntos" },
        { "hitBalls", "Golpea AAA pelotas" },
        { "make360", "Haz AAA giros de 360" },
        { "makeWalltaps", "Haz AAA toques de pared" },
        { "watchAds", "Mira AAA anuncios" },
        { "watchAnAd", "Mira un anuncio" },
        { "perfect", "¡Perfecto!" },
        { "tryAgain", "¡Inténtalo más tarde!" },
        { "walltapZone", "¡Zona de toque de pared!" },
        { "tutorial1", "Toca a la izquierda o a la derecha para esquivar obstáculos y vallas" },
        { "tutorial2", "Recoge potenciadores 360 para ganar más puntos" },
        { "tutorial3", "Las zonas de toque de pared también te dan puntos extra" },
        { "tutorialZombie", "¡Aplasta 30 zombis para quitar obstáculos y recibir más monedas!" },
        { "settings", "Ajustes" },
        { "graphics", "Gráficos" },
        { "language", "Idioma" }
    };

    /// <summary>
    /// A language without an entry here, e.g. a French device, reads every string from the English
    /// table.
    /// </summary>
    private static readonly Dictionary<SystemLanguage, Dictionary<string, string>> strings = new Dictionary<SystemLanguage, Dictionary<string, string>>
    {
        { SystemLanguage.English, english },
        { SystemLanguage.Spanish, spanish }
    };

    // Saved in PlayerPrefs "Language"; the device language until the player chooses one
    public static SystemLanguage PlayerLanguage
    {
        get
        {
            if (PlayerPrefs.HasKey(languageKey))
            {
                // The stored int is cast back with no check, so any saved value comes back as a
                // SystemLanguage.
                return (SystemLanguage)PlayerPrefs.GetInt(languageKey);
            }

            // Nothing is saved on this path, so the device language is read again on each call
            // until the setter runs.
            return Application.systemLanguage;
        }
        set
        {
            PlayerPrefs.SetInt(languageKey, (int)value);
        }
    }

    // The string for key in the player's language, else in English, else the key itself
    public static string Get(string key)
    {
        Dictionary<string, string> table;
        string value;

        // The language table is used only when the player's language has one and that table holds
        // the key.
        if (strings.TryGetValue(PlayerLanguage, out table) && table.TryGetValue(key, out value))
        {
            return value;
        }

        if (english.TryGetValue(key, out value))
        {
            return value;
        }

        // For example, Get("unknownKey") returns "unknownKey", so a missing string shows as its
        // key instead of failing.
        return key;
    }
}
