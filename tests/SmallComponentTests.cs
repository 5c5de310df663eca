/*
 * Checks small standalone components and helpers one at a time, each on its own empty scene. They
 * cover the frame-rate cap, objects kept across scene loads, a deliberate crash, the element-type
 * list, enum attribute lookup and the disk space check.
 */
using System.ComponentModel;
using System.IO;
using UnityEngine;
using Xunit;
using CIGEnums = CIG.Enums;

public class SmallComponentTests : SceneTest
{
    /// <summary>
    /// Only First carries a description, so Second tests the null result.
    /// </summary>
    private enum Tagged
    {
        [Description("first")]
        First,
        Second
    }

    /// <summary>
    /// Counts its updates, to show that other objects keep updating in the frame after the crash.
    /// </summary>
    private class UpdateCounter : MonoBehaviour
    {
        public int updates;

        private void Update() { updates++; }
    }

    [Fact]
    public void FramerateControllerCapsTheFrameRateFromAwake()
    {
        // Reset to -1 first, so the 30 must come from the component's Awake, which AddComponent
        // runs without any frame.
        Application.targetFrameRate = -1;
        new GameObject("app").AddComponent<FramerateController>();
        Assert.Equal(30, Application.targetFrameRate);
    }

    [Fact]
    public void DontDestroyOnLoadKeepsItsObjectAcrossSceneLoads()
    {
        GameObject kept = new GameObject("kept");
        kept.AddComponent<DontDestroyOnLoadScript>();
        GameObject dropped = new GameObject("dropped");
        Host.LoadScene();
        Assert.True(kept != null);
        Assert.True(dropped == null);
    }

    [Fact]
    public void CrashOnPurposeThrowsTenSecondsAfterStartAndTheFrameGoesOn()
    {
        new GameObject("crash").AddComponent<CrashOnPurpose>();
        UpdateCounter other = new GameObject("other").AddComponent<UpdateCounter>();
        // 9.5 s of half-second frames has no exception. The next second passes the 10 s mark.
        Host.Run(9.5f, 0.5f);
        Assert.DoesNotContain(Logs, l => l.Key == LogType.Exception);
        Host.Run(1f, 0.5f);
        Assert.True(Logged(LogType.Exception, "NullReferenceException"));
        int updates = other.updates;
        Host.Frame(0.5f);
        Assert.Equal(updates + 1, other.updates);
    }

    [Fact]
    public void AttachedElementTypeListChecksItsTypes()
    {
        AttachedElementTypeList list = new GameObject("list").AddComponent<AttachedElementTypeList>();
        // An empty list matches no type.
        list.elementTypes = new CIGEnums.ElementType[0];
        Assert.False(list.Check(CIGEnums.ElementType.Water));
        list.elementTypes = new[] { CIGEnums.ElementType.Water, CIGEnums.ElementType.Road };
        Assert.True(list.Check(CIGEnums.ElementType.Road));
        Assert.False(list.Check(CIGEnums.ElementType.Land));
    }

    [Fact]
    public void GetEnumPropGivesTheMembersAttributeOrNull()
    {
        Assert.Equal("first", EnumUtilities.GetEnumProp<DescriptionAttribute>(Tagged.First).Description);
        Assert.Null(EnumUtilities.GetEnumProp<DescriptionAttribute>(Tagged.Second));
    }

    [Fact]
    public void DiskSpaceCheckerWritesAndRemovesItsFileAndSeesAFullDisk()
    {
        // The checker writes this file in persistentDataPath, which the base class points at the
        // test's own folder. It is removed after a good check.
        string file = Path.Combine(SavedDataFolder, "checkdiskspacefile.tmp");
        Assert.True(DiskSpaceChecker.CanSaveFileOfSize(4));
        Assert.False(File.Exists(file));

        // A write to /dev/full fails as a write to a full disk does.
        File.CreateSymbolicLink(file, "/dev/full");
        // With the write failing, the check returns false without logging an error.
        Assert.False(DiskSpaceChecker.CanSaveFileOfSize(4));
        Assert.DoesNotContain(Logs, l => l.Key == LogType.Error);
    }
}
