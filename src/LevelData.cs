/*
 * Asset holding one level's name, goal contour points, bonus goal and pin positions, progress
 * multiplier and pass rate.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu(menuName = "Levels/Level")]
public class LevelData : ScriptableObject
{
	public string name;

    [HideInInspector]
    public string guid;


    public List<Vector2> goalContour;


	public Vector3 bonusGoalPosition;
    public Vector3 bonusGoalPinPosition;

    public float progressMultiplier = 1f;
    public  float passRate = 90f;

}
