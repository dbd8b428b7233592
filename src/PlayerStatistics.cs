/*
 * Serializable snapshot of a player's progress in a scene: position, wave, money, upgrade points,
 * station hull and shield, powerup bonuses, build limits and research state. Position is kept as
 * three separate floats.
 */
using UnityEngine;
using System;
using System.Runtime.Serialization.Formatters.Binary;

[Serializable]
public class PlayerStatistics{
    public int sceneID;
    public float positionX;
    public float positionY;
    public float positionZ;
    public int currentWave;
    public int currentCash;
    public int currentUpgradePoints;
    public float battlestationHullAmount;
    public float battlestationShieldAmount;
    //--- PlayerPowerups
    public float buildTimeBonus;
    public float researchBonus;
    public float resourceBonus;
    public float marineBonus;
    //--- Stations currently built
    public int maxShips;
    public int maxHangars;
    public int maxStations;
    public SavedResearchController savedResearchController;
}
