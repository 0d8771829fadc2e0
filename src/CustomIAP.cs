/*
 * Connects the store to the game. On Start it asks the store to initialize with this object as
 * listener and keeps the controller it receives. A purchase whose id ends in ".noads" removes ads
 * and tells GameController.
 */
using UnityEngine;
using UnityEngine.Purchasing;

public class CustomIAP : MonoBehaviour, IStoreListener {

    private StandInStore m_store;

    private void Start () {
        StandInStore.Initialize(this);
    }

    public void OnInitialized (StandInStore controller) {
        m_store = controller;
    }

    public void Purchase (string id) {
        m_store.InitiatePurchase(id);
    }

    public void Restore () {
        m_store.RestoreTransactions(ok => Debug.Log("IAP restore finished: " + ok));
    }

    public void ProcessPurchase (string id) {
        if (id.EndsWith(".noads")) {
            CustomUtils.RemoveAds();
            GameController.Instance.AdsRemoved();
        }
    }

    public void OnPurchaseFailed (string id, string reason) {
        Debug.Log("IAP purchase failed: " + id + " " + reason);
    }
}
