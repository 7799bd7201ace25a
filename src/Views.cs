using UnityEngine;

/// <summary>
/// Contract ViewsManager uses to show and hide menu views by ID.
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
    /// Every entry in views must carry an IView component, or Init throws.
    /// </summary>
    private void Awake ()
    {
        foreach (GameObject gameObject in views)
        {
            IView component = gameObject.GetComponent<IView> ();
            component.Init();
        }
    }

    void Start ()
    {
    }

    /// <summary>
    /// Presents only the first view marked as initial.
    /// </summary>
    public void Init ()
    {
        for (int i = 0; i < views.Length; i++)
        {
            IView component = views [i].GetComponent<IView> ();

            if (component.IsInitialView)
            {
                views [i].SetActive (true);
                component.Present ();
                break;
            }
        }
    }

    /// <summary>
    /// True while any view's Animation plays; each view must have an Animation component.
    /// </summary>
    public bool IsPlaying ()
    {
        for (int i = 0; i < views.Length; i++)
        {
            IView component = views [i].GetComponent<IView> ();

            if (views [i].GetComponent<Animation> ().isPlaying)
            {
                return true;
            }
        }
        return false;
    }

    public void PresentView (string viewID)
    {
        // Requests made during a transition are dropped rather than queued.
        if (IsPlaying())
        {
            return;
        }
        Resources.UnloadUnusedAssets();
        foreach (GameObject gameObject in views)
        {
            IView component = gameObject.GetComponent<IView>();
            Animation component2 = gameObject.GetComponent<Animation>();

            if (component2.isPlaying)
            {
                component2.Stop();
                component2.Play("ViewClose");
            }
        }

        int i = 0;
        // Presents the view with the matching ID and closes every other presented view.
        foreach (GameObject gameObject2 in views)
        {
            IView component3 = gameObject2.GetComponent<IView>();
            if (component3.ViewID == viewID)
            {
                if (!component3.IsPresented)
                {
                    views[i].SetActive(true);
                    component3.Present();
                }
            }
            else if (component3.IsPresented)
            {
                component3.Close();
            }

            i++;
        }
    }

    /// <summary>
    /// Returns null when no view has the given ID.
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
