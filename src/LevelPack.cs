/*
 * Ordered set of levels whose progress index is stored in PlayerPrefs under a key built from the
 * pack name. SwitchToNextLevel advances the index, and GetCurrentLevel turns it into a level
 * either directly or through ServerConfig ordering. A non-looped pack stops at an index equal to
 * the level count. A looped pack keeps counting, and after its first pass levels are chosen with a
 * seed that is redrawn at each full wrap.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class LevelPack : ScriptableObject
{

    public string name;
    public bool looped = false;
    public bool configRandomized = true;
    public List<LevelData> levels;

    /// <summary>
    /// Not serialized, so it starts at 0 and GetCurrentLevel picks a value from 100 to 99999 on
    /// first use.
    /// </summary>
    private int m_seed;

    private string GetPrefPrefix()
    {
        // Two packs with the same name share one progress index.
        return "LevelPack_" + name + "_";
    }

    public void SwitchToNextLevel()
    {
        var currentIndex = PlayerPrefs.GetInt(GetPrefPrefix() + "LevelIndex", 0);
        if(!looped && currentIndex == levels.Count)
        {
            return;
        }

        currentIndex++;
        // Each time the index reaches a multiple of Count, such as 10 or 20 with 10 levels, a new
        // seed is drawn so the next pass gets a new order.
        if((currentIndex % levels.Count) == 0)
        {
            m_seed = UnityEngine.Random.Range(100, 100000);
        }
        PlayerPrefs.SetInt(GetPrefPrefix() + "LevelIndex", currentIndex);
    }
    
    public LevelData GetCurrentLevel()
    {
        if (levels.Count == 0)
        {
            throw new UnityEngine.UnityException("Please add at least 1 level to this level pack");
        }

        if(m_seed == 0)
        {   
            m_seed = UnityEngine.Random.Range(100, 100000);
        }

        var levelIndex = PlayerPrefs.GetInt(GetPrefPrefix() + "LevelIndex",0);

        if(configRandomized)
        {

            if (IsExceededLoop())
            {
                return ServerConfig.GetLevelRandomizedFromPack(this, levelIndex, m_seed);
            }
            else
            {
                // A seed of -1 is passed while the pack has not exceeded its first pass.
                return ServerConfig.GetLevelRandomizedFromPack(this, levelIndex ,-1);

            }
        }
        else
        {
            if (IsExceededLoop())
            {
                return ServerConfig.GetLevelRandomizedFromPack(this, levelIndex, m_seed);
            }
            else
            {
                // A finished non-looped pack gives an index equal to Count, which wraps to the first
                // level as in the randomized order.
                return levels[levelIndex % levels.Count];
            }
        }
    }

    public bool IsExceededLoop()
    {
        if (!looped)
        {
            return false;
        }

        var levelIndex = PlayerPrefs.GetInt(GetPrefPrefix() + "LevelIndex", 0);
        // With 5 levels, an index of 5 or more counts as exceeded.
        var hasExceeded = levelIndex >= levels.Count;

        return hasExceeded;
    }

    public bool IsFinished()
    {
        if(looped == true)
        {
            return false;
        }

        var currentIndex = PlayerPrefs.GetInt(GetPrefPrefix() + "LevelIndex", 0);
        return currentIndex == levels.Count;
    }

    public void ResetProgress()
    {
        PlayerPrefs.SetInt(GetPrefPrefix() + "LevelIndex", 0);
    }
}
