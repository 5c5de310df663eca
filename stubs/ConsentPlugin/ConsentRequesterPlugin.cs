// Stand-in for the native consent plugin, the Java class net.obnevex.consentrequester.ConsentRequester
// on a device. It keeps the consent state, and answers the dialog as the user that the host sets up
// (userAnswer: "accepted" or "cancelled"; null, the user has not answered yet), through the
// callback object and method it is given, on the next frame. Answer is the user's tap on a dialog
// that is still open.
using System;
using UnityEngine;

namespace NativePlugins
{
    public static class ConsentRequesterPlugin
    {
        public const string JavaClassName = "net.obnevex.consentrequester.ConsentRequester";
        public const string Accepted = "accepted";
        public const string Cancelled = "cancelled";

        /// <summary>
        /// The device's part: how the user answers the next dialog.
        /// </summary>
        public static string userAnswer = Accepted;

        /// <summary>
        /// The device's part: whether the device is in the EU.
        /// </summary>
        public static bool locatedInEU = true;

        private static bool _hasRequestedConsent;
        private static bool _hasConsent;
        private static long _consentTimeStamp;
        private static bool _isShowingConsentDialog;
        private static string _callbackGameObjectName;
        private static string _callbackMethodName;

        /// <summary>
        /// Puts the plugin into the app, with no consent asked yet.
        /// </summary>
        public static void Install()
        {
            AndroidJavaClass.installedClasses[JavaClassName] = typeof(ConsentRequesterPlugin);
            resetConsent();
            _isShowingConsentDialog = false;
        }

        public static void showConsentDialog(string title, string message, string tosButtonLabel, string acceptButtonLabel, string callbackGameObjectName, string callbackMethodName)
        {
            _isShowingConsentDialog = true;
            _callbackGameObjectName = callbackGameObjectName;
            _callbackMethodName = callbackMethodName;
            if (userAnswer != null)
                Answer(userAnswer);
        }

        /// <summary>
        /// The user answers the open dialog.
        /// </summary>
        public static void Answer(string answer)
        {
            if (!_isShowingConsentDialog)
                return;
            _isShowingConsentDialog = false;
            _hasRequestedConsent = true;
            _hasConsent = answer == Accepted;
            _consentTimeStamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            UnityPlayer.UnitySendMessage(_callbackGameObjectName, _callbackMethodName, answer);
        }

        public static void resetConsent()
        {
            _hasRequestedConsent = false;
            _hasConsent = false;
            _consentTimeStamp = 0;
        }

        public static bool isLocatedInEU() { return locatedInEU; }
        public static bool hasRequestedConsent() { return _hasRequestedConsent; }
        public static bool hasConsent() { return _hasConsent; }
        public static long getConsentTimeStamp() { return _consentTimeStamp; }
        public static bool isShowingConsentDialog() { return _isShowingConsentDialog; }
    }
}
