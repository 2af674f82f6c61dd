namespace Zebra.Sdk.Weblink
{
    /// <summary>
    /// Told by <see cref="WeblinkConfigurator"/> how the configuration goes.
    /// </summary>
    public abstract class WeblinkConfigurationStateUpdater
    {
        /// <summary>
        /// The configurator is at <paramref name="newState"/>; the same state may be told again.
        /// </summary>
        public abstract void UpdateState(WeblinkConfigurationState newState);

        /// <summary>
        /// A detail of the current step, for the user.
        /// </summary>
        public abstract void ProgressUpdate(string message);
    }
}
