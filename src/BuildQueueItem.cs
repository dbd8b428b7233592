/*
 * A clickable entry in a build queue list. SetAndDrawUnitItem binds a unit object to the entry,
 * draws that unit's sprites into the entry, and locks the first entry while the selected build
 * turret is building or completed. Clicking an unlocked entry recolours all entries and records
 * this one and its position as the selection in the shared UnitInformation instance.
 */
using UnityEngine;
using UnityEngine.UI;

public class BuildQueueItem : MonoBehaviour {

    public Button button;
    GameObject unit;
    public bool underConstruction;

    void Start()
    {
    }

    public void OnClickItemButton()
    {
        // A locked entry ignores clicks, so it can never become the selected item.
        if (underConstruction)
            return;

        // Every entry in the queue goes back to the highlighted colour first, so only the clicked
        // one keeps the pressed colour afterwards; each child needs an Image component.
        for (int i = 0; i < UnitInformation.instance.buildQueueContentParent.transform.childCount; i++)
        {
            UnitInformation.instance.buildQueueContentParent.transform.GetChild(i).GetComponent<Image>().color = button.colors.highlightedColor;
        }

        transform.GetComponent<Image>().color = button.colors.pressedColor;

        UnitInformation.instance.selectedBuildQueueItem = this.gameObject;
        // The sibling index is the entry's position in the queue, so index 0 is always the head
        // entry.
        UnitInformation.instance.selectedBuildQueueItemIndex = transform.GetSiblingIndex();

    }

    //Called from unitInformation to attach the unit to every queue item
    public void SetAndDrawUnitItem(GameObject go, int index)
    {
        unit = go;
        // The child must be named QueueItem; its sprite list has to be filled from the unit before
        // DrawSpritesFromObjectToUI can copy anything to the UI.
        DrawSprites draw = transform.Find("QueueItem").GetComponent<DrawSprites>();
        draw.objectToDrawFrom = go;
        draw.AddSpriteObjectsToList();
        draw.DrawSpritesFromObjectToUI();

        // Only the head entry can be locked, and nothing here clears underConstruction again once
        // it is set.
        if (index == 0)
        {
            if (UnitInformation.instance.selectedBuildTurret.buildPhase == BuildTurretScript.BuildPhase.Building ||
                UnitInformation.instance.selectedBuildTurret.buildPhase == BuildTurretScript.BuildPhase.Completed)
            {
                button.interactable = false;
                underConstruction = true;
                transform.Find("UnderConstructionIcon").gameObject.SetActive(true);
            }
        }
    }
}
