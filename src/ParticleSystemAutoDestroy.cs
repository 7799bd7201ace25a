using UnityEngine;

public class ParticleSystemAutoDestroy : MonoBehaviour
{
    private ParticleSystem ps;

    // Use this for initialization
    void Start()
    {
        ps = GetComponent<ParticleSystem>();
    }

    // Update is called once per frame
    void Update()
    {
        // Without a ParticleSystem the object is never destroyed. A system that is not playing on
        // its first checked frame is destroyed at once.
        if (ps != null)
        {
            if (!ps.isPlaying)
            {
                Destroy(gameObject);
            }
        }
    }
}
