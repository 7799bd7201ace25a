/*
 * Runs a first-launch tutorial in which two characters are caught in turn, or skips straight to
 * the start screen if this is not the first launch. Start places both characters at their placers,
 * holds them on the first "mask" frame, then plays the peek-out clip for each placer's type.
 * Update reports to the tutorial animator whether the visible character is on screen and moves the
 * on-screen indicator. The catch methods set animator triggers, NolikCatched swaps in the second
 * character, and Finished restores the default off-screen indicators. GooglePlayLoad pauses the
 * animator until a login event sets its speed back to 1.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class TutorialStage1 : MonoBehaviour {
  public bool isOn = true;
  public Animator animator;
  public GameObject nolik;
  public GameObject simka;
  public CatchItem nolikComp;
  public CatchItem simkaComp;
  public GameObject[] allCharacters;
  public CatchPlacer nolik_place;
  public CatchPlacer simka_place;
  public RectTransform insideScreenIndicator;
  public GameObject tutorialOffScreenIndicator;
  public GameObject defaultOffScreenIndicator;
  public IndicatorTarget nolikTarget;
  public IndicatorTarget simkaTarget;
  public Camera m_camera;
  public CanvasGroup indicators;
  public Sprite defaultArrow;
  public GyroController gyroController;
  public GameObject gyroImg;
  public GameObject noGyroImg;

  private void Awake() {
    // Login success and failure both resume the animator that GooglePlayLoad paused, so the
    // tutorial continues either way.
    EasyMobile.GameServices.UserLoginSucceeded += GameServices_UserLoginSucceeded;
    EasyMobile.GameServices.UserLoginFailed += GameServices_UserLoginFailed;
  }

  private void GameServices_UserLoginFailed() {
    animator.speed = 1;
  }

  private void GameServices_UserLoginSucceeded() {
    animator.speed = 1;
  }

  private void Start() {
    // Clearing isOn here also stops LateUpdate from forcing the indicator alpha.
    if (!APIManager.Instance.isFirstInit) {
      animator.Play("stop");
      ViewsManager.Instance.PresentView("StartScreenView");
      isOn = false;
      return;
    }
    
    gyroImg.SetActive(SystemInfo.supportsGyroscope);
    noGyroImg.SetActive(!SystemInfo.supportsGyroscope);
    // Scene index 6 is loaded on top of the current scene rather than replacing it.
    SceneManager.LoadScene(6, LoadSceneMode.Additive);
    foreach (var c in allCharacters) {
      c.SetActive(false);
    }

    nolik.SetActive(true);
    nolik.transform.position = nolik_place.transform.position;
    nolik.transform.rotation = nolik_place.transform.rotation;
    simka.transform.position = simka_place.transform.position;
    simka.transform.rotation = simka_place.transform.rotation;
    nolik.transform.localScale = nolik_place.transform.localScale;
    simka.transform.localScale = simka_place.transform.localScale;
    // Playing at normalized time 0 and then setting speed to 0 holds the character and screw
    // animators on the first "mask" frame.
    nolikComp.m_CharacterAnimator.Play("mask", 0, 0f);
    nolikComp.m_ScrewAnimator.Play("mask", 0, 0f);
    simkaComp.m_CharacterAnimator.Play("mask", 0, 0f);
    simkaComp.m_ScrewAnimator.Play("mask", 0, 0f);
    nolikComp.m_CharacterAnimator.speed = 0;
    nolikComp.m_ScrewAnimator.speed = 0;
    simkaComp.m_CharacterAnimator.speed = 0;
    simkaComp.m_ScrewAnimator.speed = 0;
    // standart and peekout_left both use "peekout_left"; any other placer type leaves the character on
    // the frozen mask frame.
    if (nolik_place.placerType == CatchPlacer.PlacerType.standart) {
      nolikComp.m_CharacterAnimator.Play("peekout_left", 0, 0f);
    } else if (nolik_place.placerType == CatchPlacer.PlacerType.peekout_left) {
      nolikComp.m_CharacterAnimator.Play("peekout_left", 0, 0f);
    } else if (nolik_place.placerType == CatchPlacer.PlacerType.peekout_right) {
      nolikComp.m_CharacterAnimator.Play("peekout_right", 0, 0f);
    } else if (nolik_place.placerType == CatchPlacer.PlacerType.peekout_up) {
      nolikComp.m_CharacterAnimator.Play("peekout_up", 0, 0f);
    }

    if (simka_place.placerType == CatchPlacer.PlacerType.standart) {
      simkaComp.m_CharacterAnimator.Play("peekout_left", 0, 0f);
    } else if (simka_place.placerType == CatchPlacer.PlacerType.peekout_left) {
      simkaComp.m_CharacterAnimator.Play("peekout_left", 0, 0f);
    } else if (simka_place.placerType == CatchPlacer.PlacerType.peekout_right) {
      simkaComp.m_CharacterAnimator.Play("peekout_right", 0, 0f);
    } else if (simka_place.placerType == CatchPlacer.PlacerType.peekout_up) {
      simkaComp.m_CharacterAnimator.Play("peekout_up", 0, 0f);
    }

    // Only the character animators resume; the screw animators stay at speed 0.
    nolikComp.m_CharacterAnimator.speed = 1f;
    simkaComp.m_CharacterAnimator.speed = 1;

    animator.Play("entry");
  }

  private void Update() {
    // Only one character is active at a time; once Nolik is hidden, Simka is tracked.
    var visibleChar = nolik.activeSelf ? nolik : simka;
    var viewportPos = m_camera.WorldToViewportPoint(visibleChar.transform.position);
    var screenPoint = m_camera.WorldToScreenPoint(visibleChar.transform.position);
    // A z of 0 or less means the point is behind the camera, where x and y can still fall in 0..1.
    // For example, viewport (0.5, 1.2, 5) counts as outside because y is not below 1.
    bool isInside = viewportPos.z > 0f && 
      viewportPos.x > 0f && 
      viewportPos.x < 1.0f && 
      viewportPos.y > 0f && 
      viewportPos.y < 1.0f;
    animator.SetBool("isInside", isInside);
    if (isInside) {
      // When the character is off screen, the indicator keeps its last position.
      insideScreenIndicator.transform.position = screenPoint;
    }
  }

  private void LateUpdate() {
    if (isOn) {
      // This runs after the Update calls each frame and keeps the indicators visible for as long
      // as the tutorial is on.
      indicators.alpha = 1.0f;
    }
  }

  public void CatchNolik() {
    animator.SetTrigger("catch");
  }

  public void CatchSimka() {
    // This sets the same trigger as SimkaCatched, but does not hide Simka.
    animator.SetTrigger("finish");
  }

  /// <summary>
  /// Repeats the Simka pose setup from Start now that Simka is active.
  /// </summary>
  public void NolikCatched() {
    nolik.SetActive(false);
    simka.SetActive(true);
    simkaComp.m_CharacterAnimator.Play("mask", 0, 0f);
    simkaComp.m_ScrewAnimator.Play("mask", 0, 0f);
    simkaComp.m_CharacterAnimator.speed = 0;
    simkaComp.m_ScrewAnimator.speed = 0;
    if (simka_place.placerType == CatchPlacer.PlacerType.standart) {
      simkaComp.m_CharacterAnimator.Play("peekout_left", 0, 0f);
    } else if (simka_place.placerType == CatchPlacer.PlacerType.peekout_left) {
      simkaComp.m_CharacterAnimator.Play("peekout_left", 0, 0f);
    } else if (simka_place.placerType == CatchPlacer.PlacerType.peekout_right) {
      simkaComp.m_CharacterAnimator.Play("peekout_right", 0, 0f);
    } else if (simka_place.placerType == CatchPlacer.PlacerType.peekout_up) {
      simkaComp.m_CharacterAnimator.Play("peekout_up", 0, 0f);
    }
    simkaComp.m_CharacterAnimator.speed = 1f;
  }

  public void SimkaCatched() {
    simka.SetActive(false);
    animator.SetTrigger("finish");
  }

  public void GooglePlayLoad() {
    // Both stored keys must exist; in that case game services are not started and the animator
    // keeps running.
    if (
      PlayerPrefs.HasKey("fake_id") && 
      PlayerPrefs.HasKey("fake_name")
    ) {
      FakePlayer.Instance.userLoginFailed = true;
    } else {
      EasyMobile.GameServices.Init();
      // Speed 0 freezes the tutorial until a login callback sets it back to 1.
      animator.speed = 0;
    }
  }

  public void Finished() {
    ViewsManager.Instance.Init();
    isOn = false;
    // Both targets switch from the tutorial panel to the default off-screen panel.
    nolikTarget.CustomIndicatorPanel = defaultOffScreenIndicator;
    simkaTarget.CustomIndicatorPanel = defaultOffScreenIndicator;
    var childCount = indicators.transform.childCount;
    for (var i = 0; i < childCount; i++) {
      // The path is searched under each child; children without it, or without an Image, keep
      // their sprite.
      var image_arrow = indicators.transform.GetChild(i).Find("OffScreen/Image_Arrow");
      if (image_arrow != null) {
        var image = image_arrow.GetComponent<UnityEngine.UI.Image>();
        if (image != null) {
          image.sprite = defaultArrow;
        }
      }
    }
  }
}
