/*
 * Singleton that picks a random background combination on load and applies its camera color, unit
 * tint and up to two of four background objects. When the game saves, it stores the chosen index.
 * Other scripts read unitTintColor through the static instance.
 */
using UnityEngine;
using System.Collections.Generic;

public class BackgroundController : MonoBehaviour
{
    public static BackgroundController instance;
    public Camera bgCamera;
    public GameObject schillaeBG;
    public GameObject trolgarBG;
    public GameObject celestialBG;
    public GameObject unknownBG;

    public Color unitTintColor;

    public List<BackgroundCombinationItem> backgroundCombinations = new List<BackgroundCombinationItem>();
    public int currentBGIndex;

    public enum BGGraphic { None, SchillaeBG, TrolgarBG, CelestialBG, UnknownBG}

    void Awake()
    {
        instance = this;
        ResetBGGraphics();
        // Random.Range with ints excludes the upper bound, so the index falls between 0 and Count
        // - 1.
        currentBGIndex = Random.Range(0, backgroundCombinations.Count);
        SetBackgroundCombination(currentBGIndex);
        SaveMaster.SaveEvent += SaveFunction;

        // A screen at least 1.8 times as wide as tall, such as 2340 by 1080 at 2.17, gets a 60
        // degree background field of view. A 1920 by 1080 screen, at 1.78, keeps the inspector
        // value.
        if(Camera.main.aspect >= 1.8f)
        {
            bgCamera.fieldOfView = 60f;
        }
    }

    /// <summary>
    /// This only activates objects and never hides any, so switching combinations needs
    /// ResetBGGraphics first, as Awake does.
    /// </summary>
    public void SetBackgroundCombination (int index)
    {
        BackgroundCombinationItem curBGCombinationItem = backgroundCombinations[index];

        bgCamera.backgroundColor = curBGCombinationItem.bgCameraColor;
        unitTintColor = curBGCombinationItem.unitTintColor;

        if (curBGCombinationItem.bgMainGraphic != BGGraphic.None)
        {
            SetGraphicObject(curBGCombinationItem.bgMainGraphic);
        }
        if (curBGCombinationItem.bgSecondaryGraphic != BGGraphic.None)
        {
            SetGraphicObject(curBGCombinationItem.bgSecondaryGraphic);
        }
    }

    void SetGraphicObject (BGGraphic bgGraphic)
    {
        if (bgGraphic == BGGraphic.SchillaeBG)
            schillaeBG.SetActive(true);
        else if (bgGraphic == BGGraphic.TrolgarBG)
            trolgarBG.SetActive(true);
        else if (bgGraphic == BGGraphic.CelestialBG)
            celestialBG.SetActive(true);
        else if (bgGraphic == BGGraphic.UnknownBG)
            unknownBG.SetActive(true);
    }

    public void ResetBGGraphics ()
    {
        schillaeBG.SetActive(false);
        trolgarBG.SetActive(false);
        celestialBG.SetActive(false);
        unknownBG.SetActive(false);
    }

    void OnDestroy()
    {
        SaveMaster.SaveEvent -= SaveFunction;
    }

    void SaveFunction(object sender, System.EventArgs args)
    {
        SavedBackgroundController savedBackgroundController = new SavedBackgroundController();

        savedBackgroundController.currentBGIndex = currentBGIndex;

        // Assigns rather than appends, since a scene holds one background record that carries just
        // the index.
        SaveMaster.instance.GetListForScene().savedBackgroundController = savedBackgroundController;
    }

}
