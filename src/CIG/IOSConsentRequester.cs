/*
 * Implements the consent interface on iOS by calling native functions linked into the app through
 * P/Invoke. The getters and ResetConsent call straight through with no error handling.
 * ShowConsentDialog queues one success delegate and one error delegate per call in two static
 * multicast fields. It starts the native alert only when none is already showing. The native side
 * then calls one of two static handlers, which run every queued delegate of that kind and then
 * clear both queues and the showing flag. All of this state is static, so every instance shares
 * one pending alert.
 */
using System.Runtime.InteropServices;

using AOT;

using UnityEngine;

namespace CIG
{
    public class IOSConsentRequester : IConsentRequester
    {
        /// <summary>
        /// Signature shared by the native callbacks and the queued delegates; the native side
        /// passes a single string.
        /// </summary>
        public delegate void StringCallback(string message);

        static StringCallback _showConsentSuccessCallbacks;
        static StringCallback _showConsentErrorCallbacks;

        /// <summary>
        /// True from the moment a native alert is requested until either native handler runs, and
        /// it blocks a second request in that time.
        /// </summary>
        static bool _isShowingAlert;

        [DllImport("__Internal", EntryPoint = "ShowConsentAlert")]
        private static extern void ShowConsentAlertInternal(string title, string message, string tosButtonLabel, string acceptButtonLabel, StringCallback successCallback, StringCallback errorCallback);
        [DllImport("__Internal", EntryPoint = "HasConsent")]
        private static extern bool HasConsentInternal();
        [DllImport("__Internal", EntryPoint = "HasRequestedConsent")]
        private static extern bool HasRequestedConsentInternal();
        [DllImport("__Internal", EntryPoint = "GetConsentTimeStamp")]
        private static extern long GetConsentTimeStamp();
        [DllImport("__Internal", EntryPoint = "ResetConsent")]
        private static extern void ResetConsentInternal();
        [DllImport("__Internal", EntryPoint = "IsAlertBeingPresented")]
        private static extern bool IsAlertBeingPresentedInternal();
        [DllImport("__Internal", EntryPoint = "IsLocatedInEU")]
        private static extern bool IsLocatedInEUInternal();

        public bool IsLocatedInEU { get { return IsLocatedInEUInternal(); } }
        public bool HasRequestedConsent { get { return HasRequestedConsentInternal(); } }
        public bool HasConsent { get { return HasConsentInternal(); } }
        public long ConsentRequestTimeStamp { get { return GetConsentTimeStamp(); } }
        public bool IsShowingConsentDialog { get { return IsAlertBeingPresentedInternal(); } }

        public void ResetConsent()
        {
            ResetConsentInternal();
        }

        public void ShowConsentDialog(string title, string message, string tosButtonLabel, string acceptButtonLabel, string callbackGameObjectName, string callbackMethodName)
        {
            // Captures this call's object and method names, so each caller gets its own target;
            // the lookup by name happens only when the result arrives, and a missing object is
            // skipped without error.
            StringCallback successCallback = (result) =>
            {
                GameObject callbackGameObject = GameObject.Find(callbackGameObjectName);
                if (callbackGameObject != null)
                {
                    callbackGameObject.SendMessage(callbackMethodName, result, SendMessageOptions.DontRequireReceiver);
                }
            };

            StringCallback errorCallback = (error) =>
            {
                Debug.LogErrorFormat("Error showing consent alert: {0}", error);
            };

            // Appending instead of replacing lets callers who arrive while an alert is up still
            // receive the single result; for example, two calls before the user answers queue two
            // success delegates but start only one native alert.
            _showConsentSuccessCallbacks += successCallback;
            _showConsentErrorCallbacks += errorCallback;

            // To prevent too many calls to the SDK to ask for Consent, only call the Internal method once to request consent
            if (!_isShowingAlert)
            {
                _isShowingAlert = true;
                // The static handlers, not the lambdas, are passed to native code; a later call
                // made while the alert is up does not show its own title or labels, because no new
                // alert is requested.
                ShowConsentAlertInternal(title, message, tosButtonLabel, acceptButtonLabel, OnShowConsentAlertSuccess, OnShowConsentAlertError);
            }
        }

        /// <summary>
        /// This attribute lets AOT-compiled iOS builds expose the static method as a native
        /// callback.
        /// </summary>
        [MonoPInvokeCallback(typeof(StringCallback))]
        private static void OnShowConsentAlertSuccess(string message)
        {
            _showConsentSuccessCallbacks?.Invoke(message);

            // Both queues are cleared after a result, so the error delegates of the same calls are
            // dropped and the next request starts with empty queues.
            _showConsentErrorCallbacks = null;
            _showConsentSuccessCallbacks = null;

            _isShowingAlert = false;
        }

        [MonoPInvokeCallback(typeof(StringCallback))]
        private static void OnShowConsentAlertError(string error)
        {
            _showConsentErrorCallbacks?.Invoke(error);

            _showConsentErrorCallbacks = null;
            _showConsentSuccessCallbacks = null;

            _isShowingAlert = false;
        }
    }
}
