/*
 * Keeps one fade overlay alive across scene loads. SetUpAnimator places a fresh copy of a fade
 * panel under the fade canvas and caches its Animator, which FadeIn and FadeOut then play. Because
 * the fade-out destroys that copy, each fade sequence needs a new SetUpAnimator call first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneFader : MonoBehaviour {
	public static SceneFader instance;

	[SerializeField]
    private GameObject fadeCanvas;

    private Animator fadeAnim;

 	private void Awake()
 	{
        MakeSingleton();
    }

	/// <summary>
	/// The first instance persists across scene loads. Any later one, such as the copy placed in a
	/// reloaded scene, is destroyed at once so only one fader exists.
	/// </summary>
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
    /// <summary>
    /// Replaces any existing overlay with a new clone. The offsets are copied after parenting so
    /// the clone's edges match the source panel.
    /// </summary>
    public void SetUpAnimator(GameObject fadePanel)
    {
        if(fadeCanvas.transform.childCount == 0)
        {
            GameObject clone = Instantiate(fadePanel, transform.position, Quaternion.identity);
            clone.transform.SetParent(fadeCanvas.transform);
            clone.GetComponent<RectTransform>().offsetMin = fadePanel.GetComponent<RectTransform>().offsetMin;
            clone.GetComponent<RectTransform>().offsetMax = fadePanel.GetComponent<RectTransform>().offsetMax;
            fadeAnim = clone.GetComponent<Animator>();
        }
        else
        {
            Destroy(fadeCanvas.transform.GetChild(0).gameObject);             
            GameObject clone = Instantiate(fadePanel, transform.position, Quaternion.identity);
            clone.transform.SetParent(fadeCanvas.transform);
            clone.GetComponent<RectTransform>().offsetMin = fadePanel.GetComponent<RectTransform>().offsetMin;
            clone.GetComponent<RectTransform>().offsetMax = fadePanel.GetComponent<RectTransform>().offsetMax;
            fadeAnim = clone.GetComponent<Animator>();
        }
    }
    public void FadeIn(string levelName, float time)
    {
        StartCoroutine(FadeInAnimation(levelName, time));
    }
    public void FadeOut(float time)
    {
        StartCoroutine(FadeOutAnimation(time));
    }
    /// <summary>
    /// Waits in real seconds, so the fade still completes when Time.timeScale is 0. After the scene
    /// loads, it fades out over half the fade-in time.
    /// </summary>
    IEnumerator FadeInAnimation(string levelName, float time)
    {
        fadeAnim.gameObject.SetActive(true);
        fadeAnim.Play("FadeIn");
        yield return StartCoroutine(TimeScaleIndependentCoroutine.WaitForRealSeconds(time));
        SceneManager.LoadScene(levelName);
        FadeOut(time / 2);
    }
    /// <summary>
    /// Destroys the overlay afterwards, leaving fadeAnim pointing at a destroyed object until
    /// SetUpAnimator runs again.
    /// </summary>
    IEnumerator FadeOutAnimation(float time)
    {
        fadeAnim.Play("FadeOut");
        yield return StartCoroutine(TimeScaleIndependentCoroutine.WaitForRealSeconds(time));
        Destroy(fadeAnim.gameObject);
    }
}
