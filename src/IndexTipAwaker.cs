using UnityEngine;

public class IndexTipAwaker : MonoBehaviour
{
    float lastTime;
    // Start is called before the first frame update
    void Start()
    {
        lastTime = 0;
    }

    // Update is called once per frame
    void Update()
    {
        // Pushes transform changes to the physics scene about three times a second, so trigger
        // contacts see moved objects.
        if (Time.timeSinceLevelLoad > lastTime + 0.33f)
        {
            Physics.SyncTransforms();
            lastTime = Time.timeSinceLevelLoad;
        }
    }
}
