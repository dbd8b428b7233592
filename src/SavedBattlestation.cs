/*
 * A serializable record of one battlestation's state: rotation, hull, shield, build-turret
 * progress and queue, and a build position stored as three floats.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SavedBattlestation {   
    public float rotationZ;         
    public float currentHull;
    public float currentShield;
    public int buildTurretTimesSwitched;
    public float buildTurretbuildTimeSpent;
    
    public float buildPositionX;
    public float buildPositionY;
    public float buildPositionZ;
    //build turret queue
    public List<SavedObject> savedBuildTurretQueueObjects = new List<SavedObject>();
}
