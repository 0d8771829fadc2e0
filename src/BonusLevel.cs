/*
 * Editor-creatable asset pairing a bonus level's name and sprite with its stages.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Levels/BonusLevel")]
public class BonusLevel : ScriptableObject
{
    public string name;
    public Sprite texture;
    public LevelData[] stages;
}
