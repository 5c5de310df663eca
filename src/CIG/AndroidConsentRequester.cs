/*
 * Connects the consent interface to a Java class on Android through Unity's JNI helpers. Every
 * member opens its own AndroidJavaClass handle for the same class name and calls one static Java
 * method. The using block disposes that handle, so no handle is kept between calls. Any exception
 * from the call is caught and logged with its message and stack trace rather than thrown, and the
 * getters then return a fixed fallback value. The class holds no state of its own, so its members
 * can be called in any order.
 */
using System;
using UnityEngine;

namespace CIG
{
    public class AndroidConsentRequester : IConsentRequester
    {
        /// <summary>
        /// Fully qualified Java class name that every member resolves, so a rename on the native
        /// side must be matched here.
        /// </summary>
        const string NativeClassName = "net.obnevex.consentrequester.ConsentRequester";

        public void ResetConsent()
        {
            try
            {
                using(AndroidJavaClass nativeClassInstance = new AndroidJavaClass(NativeClassName))
                    nativeClassInstance.CallStatic("resetConsent");
            }
            catch(Exception e)
            {
                Debug.LogErrorFormat("[AndroidConsentRequester] Failed to Reset the Consent. Reason: {0}{1}Stacktrace:{1}{2}", e.Message, Environment.NewLine, e.StackTrace);
            } 
        }

        /// <summary>
        /// Only forwards the six strings and returns nothing; the Java side receives the callback
        /// object and method names, so the dialog result reaches the game only if the native code
        /// reports back to that object.
        /// </summary>
        public void ShowConsentDialog(string title, string message, string tosButtonLabel, string acceptButtonLabel, string callbackGameObjectName, string callbackMethodName)
        {
            try
            {
                using(AndroidJavaClass nativeClassInstance = new AndroidJavaClass(NativeClassName))
                    nativeClassInstance.CallStatic("showConsentDialog", title, message, tosButtonLabel, acceptButtonLabel, callbackGameObjectName, callbackMethodName);
            }
            catch(Exception e)
            {
                Debug.LogErrorFormat("[AndroidConsentRequester] Failed to show the Consent Dialog. Reason: {0}{1}Stacktrace:{1}{2}", e.Message, Environment.NewLine, e.StackTrace);
            }
        }

        public bool IsLocatedInEU
        {
            get
            {
                try
                {
                    using(AndroidJavaClass nativeClassInstance = new AndroidJavaClass(NativeClassName))
                        return nativeClassInstance.CallStatic<bool>("isLocatedInEU");
                }
                catch(Exception e)
                {
                    Debug.LogErrorFormat("[AndroidConsentRequester] Failed to obtain Is Located In EU value. Reason: {0}{1}Stacktrace:{1}{2}", e.Message, Environment.NewLine, e.StackTrace);
                }

                // Reached only after a failed native call; the fallback is true, so a device whose
                // location cannot be read is treated as inside the EU.
                return true;
            }
        }

        public bool HasRequestedConsent
        {
            get
            {
                try
                {
                    using(AndroidJavaClass nativeClassInstance = new AndroidJavaClass(NativeClassName))
                        return nativeClassInstance.CallStatic<bool>("hasRequestedConsent");
                }
                catch(Exception e)
                {
                    Debug.LogErrorFormat("[AndroidConsentRequester] Failed to obtain Requested Consent value. Reason: {0}{1}Stacktrace:{1}{2}", e.Message, Environment.NewLine, e.StackTrace);
                }

                // After a failure, false reads as consent not yet requested.
                return false;
            }
        }

        public bool HasConsent
        {
            get
            {
                try
                {
                    using(AndroidJavaClass nativeClassInstance = new AndroidJavaClass(NativeClassName))
                        return nativeClassInstance.CallStatic<bool>("hasConsent");
                }
                catch(Exception e)
                {
                    Debug.LogErrorFormat("[AndroidConsentRequester] Failed to obtain Consent value. Reason: {0}{1}Stacktrace:{1}{2}", e.Message, Environment.NewLine, e.StackTrace);
                }

                // After a failure, false means no consent is assumed.
                return false;
            }
        }

        public long ConsentRequestTimeStamp
        {
            get
            {
                try
                {
                    using(AndroidJavaClass nativeClassInstance = new AndroidJavaClass(NativeClassName))
                        return nativeClassInstance.CallStatic<long>("getConsentTimeStamp");
                }
                catch(Exception e)
                {
                    Debug.LogErrorFormat("[AndroidConsentRequester] Failed to obtain Consent value. Reason: {0}{1}Stacktrace:{1}{2}", e.Message, Environment.NewLine, e.StackTrace);
                }

                // Zero is returned after a failure, and callers cannot tell it apart from a zero
                // returned by the native side.
                return 0;
            }
        }

        public bool IsShowingConsentDialog
        {
            get
            {
                try
                {
                    using(AndroidJavaClass nativeClassInstance = new AndroidJavaClass(NativeClassName))
                        return nativeClassInstance.CallStatic<bool>("isShowingConsentDialog");
                }
                catch(Exception e)
                {
                    Debug.LogErrorFormat("[AndroidConsentRequester] Failed to obtain Consent Dialog Status. Reason: {0}{1}Stacktrace:{1}{2}", e.Message, Environment.NewLine, e.StackTrace);
                }

                // After a failure, false reports that no dialog is showing.
                return false;
            }
        }
    }
}
