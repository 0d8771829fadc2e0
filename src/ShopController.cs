/*
 * Keeps skin unlocks and the chosen skin in PlayerPrefs. A skin counts as unlocked when it is
 * first in the list or its name key holds 1. Unlocking costs gemsPerSkin times the pack number,
 * twice as much for pack 2, and picks a random locked skin of the current pack. Selecting a skin
 * shows it even when it is locked, but stores it only when it is unlocked.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShopController : MonoBehaviour {

    [System.Serializable]
    public class Skin {
        public string name;
        public Material mat;
        public int pack;
    }

    public List<Skin> skins;
    public int packId;

    private bool IsUnlocked (Skin skin) {
        return skin == skins[0] || PlayerPrefs.GetInt(skin.name, 0) == 1;
    }

    private bool CanUnlock (int pack) {
        return PlayerPrefs.GetInt("gems", 0) >= GlobalManager.GetInstance().gemsPerSkin * pack
            && skins.Exists(s => s.pack == pack && !IsUnlocked(s));
    }

    public Skin GetSelectedSkin () {
        Skin skin = skins.Find(s => s.name == PlayerPrefs.GetString("skin", ""));
        // A stored name that is missing, unknown or locked falls back to the first skin, so skins
        // must not be empty.
        return skin != null && IsUnlocked(skin) ? skin : skins[0];
    }

    // The caller applies the skin itself right after, so the flag needs nothing more here.
    public void RefreshSelectedSkin (bool apply) {
        packId = GetSelectedSkin().pack;
    }

    public bool CanUnlockNewSkins () {
        return skins.Exists(s => CanUnlock(s.pack));
    }

    public bool CanUnlockNewSkinsInCurrentPack () {
        return CanUnlock(packId);
    }

    public void UnlockRandomSkin () {
        if (!CanUnlockNewSkinsInCurrentPack()) {
            return;
        }
        GameController game = GameController.Instance;
        // Charged for packId, the same pack CanUnlock checked.
        game.RefreshGems(-GlobalManager.GetInstance().gemsPerSkin * packId, "Shop", "unlock-skin");
        List<Skin> locked = skins.FindAll(s => s.pack == packId && !IsUnlocked(s));
        Skin skin = locked[Random.Range(0, locked.Count)];
        PlayerPrefs.SetInt(skin.name, 1);
        PlayerPrefs.SetString("skin", skin.name);
        game.ApplySkin(skin.mat);
        game.RefreshUnlockSkinButtonState();
    }

    public void SelectSkin (int i) {
        Skin skin = skins[i];
        bool locked = !IsUnlocked(skin);
        packId = skin.pack;
        GameController.Instance.ApplySkin(skin.mat, locked);
        if (!locked) {
            PlayerPrefs.SetString("skin", skin.name);
        }
        GameController.Instance.RefreshUnlockSkinButtonState();
    }
}
