/*
 * Shows a one-time tutorial canvas after a delay and records its completion in PlayerPrefs under a
 * prefixed key. Show starts a coroutine that waits, then sets the animator's show flag. The
 * tutorial_animator_raise methods fire the matching UnityEvents. Start subscribes handlers to
 * onShowed, onClose and onClosed, which update isShowed and save completion. Start must therefore
 * run before those events fire.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Events;

public class TutorialCanvas: MonoBehaviour
{
  public const string TUTORIAL_PREFIX = "tutorial_";

  [Header("Tutorial name")]
  public string name;
  public bool isShowed;

  [Header("Delay before showing")]
  public float delay;

  [Header("Canvas animator")]
  public Animator animator;

  [Space]
  [Header("Called on begining of delay")]
  public UnityEvent onPreShow;
  [Header("Called after delay")]
  public UnityEvent onShow;
  [Header("Called on fully showed")]
  public UnityEvent onShowed;

  [Space]
  [Header("Called on begining of closing")]
  public UnityEvent onClose;
  [Header("Called on end of closing")]
  public UnityEvent onClosed;

  [Space]
  [Header("While is showed")]
  public UnityEvent whileShowed;

  public string Name
  {
    get { return TUTORIAL_PREFIX + name; }
  }

  void Start()
  {
    onClosed.AddListener(OnClosed);
    onShowed.AddListener(OnShowed);
    onClose.AddListener(OnClose);
  }

  void Update()
  {
    if (isShowed)
    {
      whileShowed.Invoke();
    }
  }

  public bool isFinished()
  {
    // Any stored value counts as finished, so a tutorial that was closed once never shows again.
    return PlayerPrefs.HasKey(Name);
  }

  public void Show()
  {
    if (!isFinished())
      StartCoroutine(startDelay());
  }

  public void Close()
  {
    animator.SetBool("show", false);
  }

  public void OnClosed()
  {
    // Marks the tutorial as finished, and Save writes it to disk right away.
    PlayerPrefs.SetInt(Name, 1);
    PlayerPrefs.Save();
  }

  public void OnClose()
  {
    isShowed = false;
  }

  public void OnShowed()
  {
    isShowed = true;
  }

  IEnumerator startDelay()
  {
    onPreShow.Invoke();

    // Accumulates deltaTime each frame. With a delay of 0 it still yields one frame before
    // showing.
    for (float timer = 0; timer <= delay; timer += Time.deltaTime)
      yield return null;

    animator.SetBool("show", true);
  }

  public void tutorial_animator_raise_onShow()
  {
    onShow.Invoke();
  }

  public void tutorial_animator_raise_onShowed()
  {
    onShowed.Invoke();
  }

  public void tutorial_animator_raise_onClose()
  {
    onClose.Invoke();
  }

  public void tutorial_animator_raise_onClosed()
  {
    onClosed.Invoke();
  }
}
