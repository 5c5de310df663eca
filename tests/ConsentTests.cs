/*
 * Drives ConsentRequester against the installed fake plugin: the answer preset in userAnswer, or
 * given later through Answer, reaches the named object's method only on the next frame and then
 * sets the consent state.
 */
using System.Collections.Generic;
using CIG;
using NativePlugins;
using UnityEngine;
using Xunit;

public class ConsentTests : SceneTest
{
    private class ConsentListener : MonoBehaviour
    {
        public readonly List<string> Results = new List<string>();

        /// <summary>
        /// Reached through the object and method names that Show passes, even though it is private.
        /// </summary>
        private void OnConsentResult(string result) { Results.Add(result); }
    }

    private readonly ConsentListener _listener;

    public ConsentTests()
    {
        ConsentRequesterPlugin.Install();
        ConsentRequesterPlugin.userAnswer = ConsentRequesterPlugin.Accepted;
        _listener = new GameObject("Consent Listener").AddComponent<ConsentListener>();
    }

    private static void Show()
    {
        ConsentRequester.ShowConsentDialog("Privacy", "May we?", "Terms", "Accept", "Consent Listener", "OnConsentResult");
    }

    [Fact]
    public void TheUsersAnswerReachesTheObjectAndSetsTheState()
    {
        Assert.False(ConsentRequester.HasRequestedConsent);
        Show();
        Assert.Empty(_listener.Results);
        Host.Frame(0.1f);
        Assert.Equal(new[] { "accepted" }, _listener.Results);
        Assert.True(ConsentRequester.HasRequestedConsent);
        Assert.True(ConsentRequester.HasConsent);
        Assert.True(ConsentRequester.ConsentRequestTimeStamp > 0);
        Assert.True(ConsentRequester.IsLocatedInEU);

        ConsentRequester.ResetConsent();
        Assert.False(ConsentRequester.HasConsent);
        Assert.Equal(0, ConsentRequester.ConsentRequestTimeStamp);

        // With no preset answer the dialog stays open until Answer is called.
        ConsentRequesterPlugin.userAnswer = null;
        ConsentRequesterPlugin.locatedInEU = false;
        Show();
        Assert.True(ConsentRequester.IsShowingConsentDialog);
        Assert.False(ConsentRequester.IsLocatedInEU);
        ConsentRequesterPlugin.Answer(ConsentRequester.ConsentDialogResultCancelled);
        Host.Frame(0.1f);
        Assert.Equal("cancelled", _listener.Results[1]);
        Assert.False(ConsentRequester.IsShowingConsentDialog);
        Assert.True(ConsentRequester.HasRequestedConsent);
        Assert.False(ConsentRequester.HasConsent);
        // locatedInEU is static and the constructor does not set it, so it is put back for the
        // other tests.
        ConsentRequesterPlugin.locatedInEU = true;
    }

    [Fact]
    public void WithoutTheNativeClassEachCallLogsAndFallsBack()
    {
        // Without the class each native call fails and logs a ClassNotFoundException.
        AndroidJavaClass.installedClasses.Remove(ConsentRequesterPlugin.JavaClassName);
        Show();
        ConsentRequester.ResetConsent();
        Assert.True(ConsentRequester.IsLocatedInEU);
        Assert.False(ConsentRequester.HasRequestedConsent);
        Assert.False(ConsentRequester.HasConsent);
        Assert.Equal(0, ConsentRequester.ConsentRequestTimeStamp);
        Assert.False(ConsentRequester.IsShowingConsentDialog);
        // Seven errors: one each for Show, ResetConsent and the five state reads above, which fall
        // back to true for the EU and false or 0 for the rest.
        Assert.Equal(7, Logs.FindAll(l => l.Key == LogType.Error && l.Value.Contains("ClassNotFoundException")).Count);
        Host.Frame(0.1f);
        // No answer reaches the listener either.
        Assert.Empty(_listener.Results);
    }
}
