// Stand-in for the Unity IAP store: answers unpaid unless a test calls StandInStore.SetPaid.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing {

    public interface IStoreListener {
        void OnInitialized (StandInStore controller);
        void ProcessPurchase (string productId);
        void OnPurchaseFailed (string productId, string reason);
    }

    public class StandInStore {

        private static readonly List<string> s_paid = new List<string>();
        private IStoreListener m_listener;

        // Tests only.
        public static void SetPaid (string productId, bool paid = true) {
            s_paid.Remove(productId);
            if (paid) {
                s_paid.Add(productId);
            }
        }

        public static void Initialize (IStoreListener listener) {
            Debug.Log("Store: initialize");
            listener.OnInitialized(new StandInStore { m_listener = listener });
        }

        public void InitiatePurchase (string productId) {
            Debug.Log("Store: purchase " + productId);
            if (s_paid.Contains(productId)) {
                m_listener.ProcessPurchase(productId);
            }
            else {
                m_listener.OnPurchaseFailed(productId, "PaymentDeclined");
            }
        }

        /// <summary>
        /// Replays ProcessPurchase for every product marked paid, whatever its type, then always
        /// reports true, while a real restore can report failure.
        /// </summary>
        public void RestoreTransactions (Action<bool> done) {
            Debug.Log("Store: restore");
            foreach (string id in s_paid.ToArray()) {
                m_listener.ProcessPurchase(id);
            }
            done(true);
        }
    }
}
