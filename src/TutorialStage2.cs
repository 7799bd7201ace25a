/*
 * A tutorial screen that starts the menu music when it starts. Its public slide methods move the
 * tutorial animator from one slide to another and animate the points on the active rating items.
 */
using UnityEngine;
using TMPro;

public class TutorialStage2 : MonoBehaviour
{
    public Animator animator;

    public UIRatingItem[] ratingItems;

    public MenuMusic menuMusic;

    private void Start ()
    {
        menuMusic.Play();
    }

    public void Slide2_FadeOut ()
    {
        // Items that are null or inactive in the hierarchy are skipped.
        foreach (UIRatingItem uiRatingItem in ratingItems)
        {
            if (uiRatingItem != null)
            {
                if (uiRatingItem.gameObject.activeInHierarchy)
                {
                    uiRatingItem.AnimatePoints();
                }
            }
        }
    }

    public void Slide4_FadeOut ()
    {
        animator.Play("Slide5_FadeIn");
    }


    public void Slide3_FadeOut ()
    {
        animator.Play("Slide2_FadeIn");
    }
}
