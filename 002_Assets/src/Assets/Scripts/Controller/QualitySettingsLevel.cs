/*
 * Keeps the graphics quality level and its row of buttons in step. On load it applies the saved
 * level, or saves and applies level 2 when none exists, and marks that level's button blue and
 * inert. SetQualitySettings saves and applies a new level and repaints every button, leaving only
 * the chosen one blue and disabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class QualitySettingsLevel : MonoBehaviour 
{
    [SerializeField]
    private Button[] graphicSettingsButtons;

    private int quality;

    /// <summary>
    /// The saved level indexes graphicSettingsButtons directly, so it must lie within the array.
    /// </summary>
    void Awake()
    {
        if (PlayerPrefs.HasKey("Quality"))
        {
            quality = PlayerPrefs.GetInt("Quality");

            graphicSettingsButtons[quality].GetComponent<Image>().color = Color.blue;
            graphicSettingsButtons[quality].interactable = false;
            graphicSettingsButtons[quality].enabled = false;

            // Here the level is applied without expensive changes, whereas the first-run and
            // button paths pass true.
            QualitySettings.SetQualityLevel(quality, false);
        }
        else
        {
            PlayerPrefs.SetInt("Quality", 2);
            QualitySettings.SetQualityLevel(2, true);

            graphicSettingsButtons[2].GetComponent<Image>().color = Color.blue;
            graphicSettingsButtons[2].interactable = false;
            graphicSettingsButtons[2].enabled = false;
        }

        Debug.Log(quality);
    }

    public void SetQualitySettings(int graphicLevel)
    {
        PlayerPrefs.SetInt("Quality", graphicLevel);

        for (int i = 0; i < graphicSettingsButtons.Length; i++)
        {
            if (i == graphicLevel)
            {
                graphicSettingsButtons[i].GetComponent<Image>().color = Color.blue;
                graphicSettingsButtons[i].interactable = false;
                graphicSettingsButtons[i].enabled = false;

                QualitySettings.SetQualityLevel(graphicLevel, true);
            }
            else
            {
                graphicSettingsButtons[i].GetComponent<Image>().color = Color.white;
                graphicSettingsButtons[i].interactable = true;
                graphicSettingsButtons[i].enabled = true;
            }
        }
    }
}
