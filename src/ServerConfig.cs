/*
 * Picks the level at a wrapped index of a pack, either in the pack's own order or in a shuffle
 * fixed by the seed.
 */
using System.Collections.Generic;
using UnityEngine;

public static class ServerConfig {

    private static bool m_remote;

    public static void Initialize (bool remote) {
        m_remote = remote;
    }

    // Seed -1 keeps the pack's order; another seed gives the same shuffle each time.
    public static LevelData GetLevelRandomizedFromPack (LevelPack pack, int index, int seed) {
        int count = pack.levels.Count;
        if (seed == -1) {
            return pack.levels[index % count];
        }
        // The global Random state is saved and restored so the seeded shuffle does not disturb
        // other draws. An empty pack makes the modulo throw.
        Random.State prevRand = Random.state;
        Random.InitState(seed);
        List<int> order = new List<int>();
        for (int i = 0; i < count; i++) {
            order.Insert(Random.Range(0, i + 1), i);
        }
        Random.state = prevRand;
        return pack.levels[order[index % count]];
    }
}
