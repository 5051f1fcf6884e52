/*
 * Drives a day/night cycle for a level. Awake fills the sky and sun lists with entries at 25, 50
 * and 80 percent of the day and the stars and moon lists at 25 and 80, calls Init on the sky and
 * stars lists once they are filled, and then samples once. Each Update turns elapsed game time
 * into a percentage of the day and asks every list for its parameters at that time. The results
 * sit in read-only properties that other code and Describe read.
 */
using Tellafen.FarlandSkies.LowPoly.DotParams;
using UnityEngine;

// Stands in for the Farland Skies day/night controller a level scene holds (its asset code is not in
// the project): each frame it reads the sky, sun, moon and stars parameters for the time of day.
public class SkyCycle : MonoBehaviour
{
    public float dayLength = 120f;
    public float startTime = 30f;
    public SkyParamsList skyParams = new SkyParamsList();
    public StarsParamsList starsParams = new StarsParamsList();
    public SunParamsList sunParams = new SunParamsList(3);
    public MoonParamsList moonParams = new MoonParamsList(2);

    public float timeOfDay { get; private set; }
    public SkyParam sky { get; private set; }
    public SunParam sun { get; private set; }
    public MoonParam moon { get; private set; }
    public StarsParam stars { get; private set; }

    void Awake()
    {
        skyParams.Params.Add(new SkyParam { Time = 25f, TopColor = new Color(0.3f, 0.6f, 1f), MiddleColor = new Color(0.6f, 0.8f, 1f), BottomColor = Color.white, CloudsTint = Color.white });
        skyParams.Params.Add(new SkyParam { Time = 50f, TopColor = new Color(0.2f, 0.5f, 1f), MiddleColor = new Color(0.5f, 0.7f, 1f), BottomColor = Color.white, CloudsTint = Color.white });
        skyParams.Params.Add(new SkyParam { Time = 80f, TopColor = new Color(0.05f, 0.05f, 0.2f), MiddleColor = new Color(0.1f, 0.1f, 0.3f), BottomColor = new Color(0.2f, 0.2f, 0.4f), CloudsTint = Color.gray });
        skyParams.Init();
        starsParams.Params.Add(new StarsParam { Time = 25f, TintColor = Color.clear });
        starsParams.Params.Add(new StarsParam { Time = 80f, TintColor = Color.white });
        starsParams.Init();
        sunParams.Add(25f, new SunParam { Time = 25f, TintColor = Color.yellow, LightColor = Color.white, LightIntencity = 1.2f });
        sunParams.Add(50f, new SunParam { Time = 50f, TintColor = Color.white, LightColor = Color.white, LightIntencity = 1.5f });
        sunParams.Add(80f, new SunParam { Time = 80f, TintColor = Color.red, LightColor = Color.gray, LightIntencity = 0f });
        moonParams.Add(25f, new MoonParam { Time = 25f, LightIntencity = 0f });
        moonParams.Add(80f, new MoonParam { Time = 80f, TintColor = Color.white, LightColor = Color.blue, LightIntencity = 0.6f });
        // Sampling once here sets sky, sun, moon and stars before the first frame's Update, so
        // nothing that reads them sooner, Describe included, finds null.
        Update();
    }

    void Update()
    {
        // The result is a percentage of the day in [0, 100): with dayLength 120 and startTime 30,
        // 60 s of game time gives 30 + 50 = 80, the last entry, and 168 s gives 30 + 140 = 170,
        // which wraps to 70.
        timeOfDay = (startTime + Time.time / dayLength * 100f) % 100f;
        sky = skyParams.GetParamPerTime(timeOfDay);
        sun = sunParams.GetParamPerTime(timeOfDay);
        moon = moonParams.GetParamPerTime(timeOfDay);
        stars = starsParams.GetParamPerTime(timeOfDay);
    }

    /// <summary>
    /// The invariant culture makes the numbers print with a decimal point whatever the machine's
    /// locale.
    /// </summary>
    public string Describe() =>
        "sky at " + timeOfDay.ToString("F1", System.Globalization.CultureInfo.InvariantCulture) + "% of the day: top " + sky.TopColor +
        ", sun light " + sun.LightIntencity.ToString("F2", System.Globalization.CultureInfo.InvariantCulture) +
        ", moon light " + moon.LightIntencity.ToString("F2", System.Globalization.CultureInfo.InvariantCulture) + ", stars " + stars.TintColor;
}
