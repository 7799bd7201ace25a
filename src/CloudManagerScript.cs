/*
 * Spawns a cloudPrefab copy under this object every delay seconds while the static spawnClouds
 * flag stays true.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CloudManagerScript : MonoBehaviour
{
    public GameObject cloudPrefab;
    public static bool spawnClouds = true;
    public float delay;

    // Start is called before the first frame update
    void Start()
    {
        StartCoroutine(SpawnClouds());   
    }

    IEnumerator SpawnClouds()
	{
		// The flag is checked only between spawns.
		while (spawnClouds)
		{
            Instantiate(cloudPrefab, transform);
            yield return new WaitForSeconds(delay);
        }
    }

}
