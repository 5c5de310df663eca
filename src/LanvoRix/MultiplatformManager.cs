namespace LanvoRix {
    public enum DeviceFormFactor {
        Phone,
        Tablet,
        MacOSDesktop
    }

    /// <summary>
    /// What the device's native side tells of it.
    /// </summary>
    public class NativeBindings {
        public DeviceFormFactor DeviceFormFactor { get; set; } = DeviceFormFactor.Tablet;
    }

    public class MultiplatformManager : Singleton<MultiplatformManager> {
        public NativeBindings NativeBindings { get; private set; } = new NativeBindings();
    }
}
