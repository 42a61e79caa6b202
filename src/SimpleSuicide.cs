using UnityEngine;

public class SimpleSuicide : MonoBehaviour
{
    public float destroyTime;    
    // Update is called once per frame
    void Update()
    {
        destroyTime -= Time.deltaTime;
        // Removes the object after destroyTime seconds of scaled time.
        if (destroyTime < 0) Destroy(gameObject);
    }
}
