/*
 * Location picker panel. Showing it scrolls the list to CatchManager's DesiredLocation. OnShow
 * copies costs from LocationsManager, updates lock and selection states, and pulses locked items
 * the player can afford. A click on an unlocked item sets DesiredLocation, moves the selection
 * border and updates every preview image.
 */
using UnityEngine;
using P7.CanvasFlow;
using UnityEngine.UI;

public class LocationSelectView2 : MonoBehaviour
{
    public Animator animator;
    public LocationSelectView2Item[] locations;
    public Storyboard shopViewStoryboard;
    public ScrollRect locationsScrollRect;
    public Image[] locImages;
    /// <summary>
    /// The IsShow property reads the animator's "show" parameter, not this field.
    /// </summary>
    public bool isShow;

    public bool IsShow
    {
        get{return animator.GetBool("show");}
        set 
        {
            animator.SetBool("show", value);

            // Scrolling happens only when the panel is being shown.
            if(value)
            {
                for (int i = 0; i < locations.Length; i++)
                {
                    if(locations[i].loc_name == PhotonSingleton<CatchManager>.Instance.DesiredLocation)
                    {
                        RectTransform selectedLocation = locations[i].GetComponent<RectTransform>();
                        if(selectedLocation != null)
                        {
                            // Forces a layout pass so the positions used below are current.
                            Canvas.ForceUpdateCanvases();
                            // Converts the content and the selected item positions into the scroll
                            // rect's local space. It offsets the content by their difference and
                            // then moves it down by one item height.
                            locationsScrollRect.content.anchoredPosition = (Vector2)locationsScrollRect.transform.InverseTransformPoint(locationsScrollRect.content.position)
                              - (Vector2)locationsScrollRect.transform.InverseTransformPoint(selectedLocation.position) - new Vector2(0, selectedLocation.rect.height);
                        }
                    }
                }
            }
        }
    }

    void Start()
    {
        // Selects the second item at start, so at least two items are required. If that item is
        // locked, this shows the locked popup instead.
        onLocationClick(locations[1].gameObject);
        // The handler ignores the locationId argument and refreshes lock and selection on every
        // item.
        Singleton<LocationsManager>.Instance.LocationUnlocked += Instance_LocationUnlocked;
    }

    void Instance_LocationUnlocked(int locationId)
    {
        for (int i = 0; i < locations.Length; i++)
        {
            locations[i].IsLocked = !Singleton<LocationsManager>.Instance.GetIsUnlocked(locations[i].apiId);
            locations[i].IsSelected = PhotonSingleton<CatchManager>.Instance.DesiredLocation == locations[i].loc_name;
        }
    }

    public void OnShow()
    {
        // Matches items to locations by apiId. Items with no matching location keep their previous
        // cost.
        foreach (LocationsManager.Location location in Singleton<LocationsManager>.Instance.Locations)
        {
            foreach (LocationSelectView2Item locationView in locations)
            {
                if(locationView.apiId == location.id)
                {
                    locationView.cost = location.value;
                }
            }
        }

        foreach (LocationSelectView2Item location in locations)
        {
            location.IsLocked = !Singleton<LocationsManager>.Instance.GetIsUnlocked(location.apiId);
            location.IsSelected = PhotonSingleton<CatchManager>.Instance.DesiredLocation == location.loc_name;
            // An item pulses when it is locked and costs no more than the last known balance. For
            // example, a cost of 100 with a balance of 150 restarts the pulse from frame 0.
            if(location.IsLocked && location.cost <= Singleton<GlobalContainer>.Instance.infoBar.lastBalance)
            {
                location.GetComponent<Animator>().SetBool("loop", true);
                location.GetComponent<Animator>().Play("PlayButtonTutorialScale", 0, 0);
            }
            else
            {
                location.GetComponent<Animator>().SetBool("loop", false);
            }
        }
    }

    public void onLocationClick(GameObject sender)
    {
        LocationSelectView2Item location = sender.GetComponent<LocationSelectView2Item>();

        // A locked item only shows the locked popup and leaves the current selection unchanged.
        if(location.IsLocked)
        {
            Singleton<GlobalContainer>.Instance.locationIsLocked.IsShow = true;
            return;
        }

        PhotonSingleton<CatchManager>.Instance.DesiredLocation = location.loc_name;

        // Clearing every item before marking the clicked one keeps only one border visible.
        for (int i = 0; i < locations.Length; i++)
        {
            locations[i].IsSelected = false;
        }

        foreach (Image item in locImages)
        {
            item.sprite = location.sprite;
        }

        location.IsSelected = true;
    }
}
