/*
 * A serializable flat record of one saved fighter, ship or debris object. It holds identity,
 * transform, hull, shield, cost and marine values with their originals, ship AI state, items,
 * engine colour and repair progress.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[Serializable]
public class SavedObject {
    public enum ObjectType { Fighter, Ship, Debree }
    public ObjectType objectType;   

    /// <summary>
    /// Faction, tag, race and the ship AI fields below are held as text rather than typed enums.
    /// </summary>
    public string faction;
    public string tag;
    public string race;
    public string designSaveList;
    public string objectName;
    /// <summary>
    /// Position, the AI vector target and the engine colour are each split into per-component
    /// floats.
    /// </summary>
    public float positionX;
    public float positionY;
    public float positionZ;
    public float rotationZ;
    public float hullAmount;
    public float shieldAmount;
    public float maxHullAmount;
    public float maxShieldAmount;
    public float maxHullAmountOriginal;
    public float maxShieldAmountOriginal;
    public int cost;
    public int originalCost;
    public int amountMarines;
    public int amountMarinesOriginal;
    public bool isClone;
    public bool isSavedDesign;
    public bool originalValuesSet;
    public bool doNotSave;
    //shipAI
    public string shipAIshipBehavior;
    public string shipAIshipAttackBehavior;
    public string shipAIshipTargetBehavior;
    public string shipAIShipState;
    public float shipAIVectorTargetX;
    public float shipAIVectorTargetY;
    public float shipAIVectorTargetZ;
    //Unit numbers
    public int unitID;
    public int fighterHomeInstanceID;    
    

    
    //Capture point Parent for captured battlestations
    public string capturePointParent;
    public string buildPositionParent;
    
    public float engineOriginalRotation;
    public bool engineOriginalValuesSet;
    
    public float engineColorR;
    public float engineColorG;
    public float engineColorB;
    public float engineColorA;

    public bool ceaseFireEnabled;

    public float teleportTimerSliderValue;

    /// <summary>
    /// Starts as an empty list when constructed, so a record with no items holds an empty list
    /// rather than null.
    /// </summary>
    public List<SavedItem> savedItems = new List<SavedItem>();

    
    //repair
    public bool unitInRepair;
    
    public float savedRepairTimeLeft;
    public float savedRepairAmountLeft;
    
}
