using UnityEngine;

namespace CIG {
    /// <summary>
    /// Static front for consent calls. The static constructor sets the backing requester to the
    /// iOS implementation on iOS builds and to the Android one elsewhere.
    /// </summary>
    public static class ConsentRequester {
        public const string ConsentDialogResultCancelled = "cancelled";

        static IConsentRequester _consentRequester;

        static ConsentRequester() {
#if UNITY_IOS
            _consentRequester = new IOSConsentRequester();
#else
            _consentRequester = new AndroidConsentRequester();
#endif
        }

        public static void ShowConsentDialog(string title, string message, string tosButtonLabel, string acceptButtonLabel, string callbackGameObjectName, string callbackMethodName) {
            _consentRequester.ShowConsentDialog(title, message, tosButtonLabel, acceptButtonLabel, callbackGameObjectName, callbackMethodName);
        }

        public static void ResetConsent() {
            _consentRequester.ResetConsent();
        }

        public static bool IsLocatedInEU { get { return _consentRequester.IsLocatedInEU; } }
        public static bool HasRequestedConsent { get { return _consentRequester.HasRequestedConsent; } }
        public static bool HasConsent { get { return _consentRequester.HasConsent; } }
        public static long ConsentRequestTimeStamp { get { return _consentRequester.ConsentRequestTimeStamp; } }
        public static bool IsShowingConsentDialog { get { return _consentRequester.IsShowingConsentDialog; } }

        public static bool IsAvailableOnPlatform {
            // Only checks that a requester was assigned. It does not query the native side.
            get { return (_consentRequester != null); }
        }
    }
}
