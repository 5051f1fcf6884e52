using UnityEngine;

// Makes a button pulse (grow and shrink) while the component is enabled; real time, so it also pulses while paused.
public class PressTween : MonoBehaviour
{
    [SerializeField]
    private float pulseAmount = 0.05f;
    [SerializeField]
    private float pulseSpeed = 1f;

    private Vector3 startScale;

    void Awake()
    {
        startScale = transform.localScale;
    }

    void Update()
    {
        float t = Mathf.PingPong(Time.realtimeSinceStartup * pulseSpeed, 1f);

        transform.localScale = startScale * (1f + pulseAmount * (2f * t - 1f));
    }

    void OnDisable()
    {
        transform.localScale = startScale;
    }
}
