/*
 * Shows a level as a bar of child objects: the first power children stay active and all children
 * share one colour.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class Battery : MonoBehaviour 
{
	public Color colorA;
	public Color colorB;

	public void SetPower( int power )
	{
		int len = transform.childCount;

		power = Mathf.Clamp( power, 0, len );

		for ( int i = 0; i < len; i++ )
		{
			transform.GetChild( i ).gameObject.SetActive( i < power );
		}

		UpdateColors();
	}

	public void UpdateColors()
	{
		int count = transform.childCount;

		int activeCount = 0;

		for ( int i = 0; i < count; i++ )
		{
			if ( transform.GetChild( i ).gameObject.activeSelf ) activeCount++;
		}

		// With 5 children and 3 active, the colour sits 60% of the way from colorA to colorB.
		Color col = Color.Lerp( colorA, colorB, (float)activeCount / (float)count );

		for ( int i = 0; i < count; i++ )
		{
			Graphic g = transform.GetChild( i ).GetComponent<Graphic>();

			if ( g != null )
				g.color = col;
		}
	}
}
