/*
 * A location entry in a magnetic scroll list. It shows one of six Animator states, chosen by its
 * position relative to the list's selected item and by whether LocationsManager marks its location
 * as unlocked. It recomputes that state when location data arrives, when its own location is
 * unlocked and when the scroll selection changes. Unlock passes its apiId and cost to
 * LocationsManager.
 */
using MagneticScrollView;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;

public class UILocationSelectItem : MonoBehaviour {

    public Sprite sprite;
    public string locationName;
    public MagneticScrollRect scrollView;
    public int apiId;
    public int cost;
    public Animator animatedLayout;
    public TextMeshProUGUI costTxt;

    /// <summary>
    /// UpdateState picks entries by index: 0–1 for items after the selection, 2–3 for the selected
    /// item, 4–5 for items before it. Even indices are the unlocked variants and odd indices the
    /// locked ones.
    /// </summary>
    public static readonly string[] STATES = new string[] {
        "NEXT_UNLOCKED",
        "NEXT_LOCKED",
        "CURRENT_UNLOCKED",
        "CURRENT_LOCKED",
        "PREV_UNLOCKED",
        "PREV_LOCKED",
    };

    /// <summary>
    /// Subscribes to LocationsManager events and to both scroll selection events so the state
    /// follows data and selection changes.
    /// </summary>
    private void Start() {
        Singleton<LocationsManager>.Instance.SendDataToUIItems += DataReceived;
        Singleton<LocationsManager>.Instance.LocationUnlocked += OnLocationUnlocked;

        scrollView.onSelectionChange.AddListener(OnScrollSelectionChange);
        scrollView.onDelaySelectionChange.AddListener(OnScrollSelectionChange);
    }

    public void Unlock() {
        Singleton<LocationsManager>.Instance.UnlockLocation(apiId, cost);
    }

    private void OnLocationUnlocked(int locationId) {
        if (locationId == apiId) UpdateState(null);
    }

    /// <summary>
    /// Cost and its text come from the Locations entry whose id matches apiId; with no match both
    /// keep their current values. The state is recomputed in either case.
    /// </summary>
    private void DataReceived(LocationsManager.LocationArray locations) {
        foreach(var loc in Singleton<LocationsManager>.Instance.Locations) {
            if (loc.id == apiId) {
                this.cost = loc.value;
                costTxt.text = this.cost.ToString();
            }
        }
        UpdateState(null);
    }

    /// <summary>
    /// Only ids 1 to 5 can be unlocked, each when its matching location_N flag equals 1.
    /// </summary>
    private bool getIsUnlocked() {
        switch(apiId) {
            case 1: return Singleton<LocationsManager>.Instance.LocationsUnlocked.location_1 == 1;
            case 2: return Singleton<LocationsManager>.Instance.LocationsUnlocked.location_2 == 1;
            case 3: return Singleton<LocationsManager>.Instance.LocationsUnlocked.location_3 == 1;
            case 4: return Singleton<LocationsManager>.Instance.LocationsUnlocked.location_4 == 1;
            case 5: return Singleton<LocationsManager>.Instance.LocationsUnlocked.location_5 == 1;
            default: return false;
        }
    }

    public void OnScrollSelectionChange(GameObject obj) {
        UpdateState(obj);
    }

    /// <summary>
    /// The state comes from the scroll's CurrentSelectedIndex, not from the passed object. Example:
    /// at sibling index 1 with index 3 selected, an unlocked item gets PREV_UNLOCKED. At index 4
    /// with index 3 selected, a locked item gets NEXT_LOCKED.
    /// </summary>
    public void UpdateState(GameObject obj) {
        var nextState = STATES[2];
        var isUnlocked = getIsUnlocked();

        // clear all
        foreach(var state in STATES) {
            animatedLayout.SetBool(state, false);
        }

        var selfIndex = transform.GetSiblingIndex();
        var currentIndex = scrollView.CurrentSelectedIndex;

        if (selfIndex == currentIndex) {
            nextState = isUnlocked ? STATES[2] : STATES[3];
        } else if (selfIndex < currentIndex) {
            nextState = isUnlocked ? STATES[4] : STATES[5];
        } else if (selfIndex > currentIndex) {
            nextState = isUnlocked ? STATES[0] : STATES[1];
        }

        animatedLayout.SetBool(nextState, true);
    }
}
