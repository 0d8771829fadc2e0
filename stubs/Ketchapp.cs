// Stand-in for the Ketchapp promotion SDK: results reach every live KetchappCallbackBehaviour.
using System;
using UnityEngine;

namespace Ketchapp
{
    public static class KetchappPromo
    {
        public class OnGDPRResultArgs { public bool HasBeenAccepted; }

        public class OnPromotionResultArgs
        {
            public enum PromotionResultEnum { SUCCESS, FAILED }
            public PromotionResultEnum PromotionResult;
        }

        static KetchappCallbackBehaviour[] Live() { return UnityEngine.Object.FindObjectsOfType<KetchappCallbackBehaviour>(); }

        public static bool IsInGDPRCountry() { return Environment.GetEnvironmentVariable("KETCHAPP_GDPR") == "1"; }

        public static void RequestKetchappPromo(bool hidden)
        {
            Debug.Log("Ketchapp: RequestKetchappPromo hidden=" + hidden);
            if (IsInGDPRCountry() && !hidden)
                Debug.Log("Ketchapp: consent dialog shown");
            var args = new OnPromotionResultArgs();
            args.PromotionResult = hidden ? OnPromotionResultArgs.PromotionResultEnum.FAILED : OnPromotionResultArgs.PromotionResultEnum.SUCCESS;
            foreach (var b in Live())
                b.OnPromotionLoadResult(args);
        }

        public static void AnswerGDPR(bool accepted)
        {
            var args = new OnGDPRResultArgs();
            args.HasBeenAccepted = accepted;
            foreach (var b in Live())
                b.OnGDPRResult(args);
        }

        public static void ClosePromotion()
        {
            foreach (var b in Live())
                b.OnPromotionClosed();
        }

        public static void FetchSquare() { Debug.Log("Ketchapp: FetchSquare"); }
        public static void ShowSquare(Vector3 position, Camera camera) { Debug.Log("Ketchapp: ShowSquare"); }
        public static void RemoveSquare() { Debug.Log("Ketchapp: RemoveSquare"); }
    }

    public class KetchappCallbackBehaviour : MonoBehaviour
    {
        public virtual void OnGDPRResult(KetchappPromo.OnGDPRResultArgs args) { }
        public virtual void OnPromotionLoadResult(KetchappPromo.OnPromotionResultArgs args) { }
        public virtual void OnPromotionClosed() { }
    }
}
