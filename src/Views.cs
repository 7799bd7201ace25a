/*
 * Defines the IView contract for screens and ViewsManager, which holds the view GameObjects and
 * switches between them by ID. Awake calls Init on every view, Init presents the first initial
 * view, and PresentView presents the requested view while closing the others that are presented.
 */
using UnityEngine;

/// <summary>
/// Views report their ID and state and receive lifecycle calls; ViewsManager reads ViewID,
/// IsPresented and IsInitialView to decide which of Present or Close to call.
/// </summary>
public interface IView {
    string ViewID { get;}
    bool IsPresented { get; }
    bool IsInitialView { get; }

    void Init();
    void Present ();
    void Close ();
    void OnPresented ();
    void OnPresent ();
    void OnClosed ();
}

public class ViewsManager : Singleton<ViewsManager>
{
    public GameObject[] views;

    /// <summary>
    /// Every object in views needs an IView component, since Init is called on the result without a
    /// check.
    /// </summary>
    private void Awake ()
    {
        foreach (GameObject viewObject in views)
        {
            IView view = viewObject.GetComponent<IView> ();
            view.Init();
        }
    }

    void Start ()
    {
    }

    public void Init ()
    {
        // Only the first view marked initial is activated and presented; later ones are left
        // alone.
        for (int i = 0; i < views.Length; i++)
        {
            IView view = views [i].GetComponent<IView> ();

            if (view.IsInitialView)
            {
                views [i].SetActive (true);
                view.Present ();
                break;
            }
        }
    }

    /// <summary>
    /// True when any view's Animation is playing. PresentView uses it to ignore requests during a
    /// transition.
    /// </summary>
    public bool IsPlaying ()
    {
        for (int i = 0; i < views.Length; i++)
        {
            if (views [i].GetComponent<Animation> ().isPlaying)
            {
                return true;
            }
        }
        return false;
    }

    public void PresentView (string viewID)
    {
        if (IsPlaying())
        {
            return;
        }
        Resources.UnloadUnusedAssets();
        foreach (GameObject viewObject in views)
        {
            Animation viewAnimation = viewObject.GetComponent<Animation>();

            if (viewAnimation.isPlaying)
            {
                viewAnimation.Stop();
                viewAnimation.Play("ViewClose");
            }
        }

        int i = 0;
        // Every view whose ID matches is activated and presented if it is not already; every other
        // presented view is closed.
        foreach (GameObject viewObject in views)
        {
            IView view = viewObject.GetComponent<IView>();
            if (view.ViewID == viewID)
            {
                if (!view.IsPresented)
                {
                    views[i].SetActive(true);
                    view.Present();
                }
            }
            else if (view.IsPresented)
            {
                view.Close();
            }

            i++;
        }
    }

    /// <summary>
    /// Returns the first view with a matching ID, or null when none matches.
    /// </summary>
    public GameObject GetView (string viewID)
    {
        for (int i = 0; i < views.Length; i++)
        {
            if (views [i].GetComponent<IView>().ViewID == viewID)
            {
                return views [i];
            }
        }
        return null;
    }
}
