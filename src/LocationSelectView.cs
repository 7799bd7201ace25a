/*
 * Plays music while presented and stops it on Close. Releasing Escape quits the application, but
 * only once the view's animation has stopped and while the shop is closed.
 */
using UnityEngine;


public class LocationSelectView : MonoBehaviour, IView
{
    public string ViewID{ get{ return viewID; } }
    public bool IsPresented { get { return isPresented; } }
    public bool IsInitialView { get { return isInitialView; } }

    public string viewID = "LocationSelectView";
    public bool isInitialView = true;


    private bool isPresented;

    public Animation m_Animation;
    public RecordManager m_RecordManager;
    public AudioSource m_Music;

    public void Present()
    {
        if (!isPresented)
        {
            m_Animation.Play("ViewPresent");
        }
    }

    public void Close()
    {
        if (isPresented)
        {
            m_Animation.Play("ViewClose");
        }
        isPresented = false;
        m_Music.Stop();
    }

    public void OnPresented()
    {
        isPresented = true;
        m_Music.Play();
    }

    public void OnPresent()
    {
        gameObject.SetActive(true);
    }

    public void OnClosed()
    {
        gameObject.SetActive(false);
    }

    public void Init()
    {
      
    }

    private void Start()
    {

    }

    private void Update()
    {
        // Escape is ignored during the present and close animations. GetKeyUp fires when the key
        // is released.
        if (isPresented && !m_Animation.isPlaying)
        {
            if (Input.GetKeyUp(KeyCode.Escape))
            {
                if (GlobalContainer.Instance.shopViewIsPresented)
                {
                    return;
                }
                Application.Quit();
            }
        }
    }
}
