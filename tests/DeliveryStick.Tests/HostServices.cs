using Resto.Front.Api;

// The host's services and the plug-in's settings are process-wide statics.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace DeliveryStick.Tests
{
    /// <summary>
    /// The host's part for the tests: a log kept in memory and a data folder of the test's own.
    /// </summary>
    internal sealed class TestHost : ILog, IIntegrationService
    {
        public List<string> Lines { get; } = new List<string>();

        public string DataDirectory { get; } = Directory.CreateTempSubdirectory("deliverystick-").FullName;

        public static TestHost Install()
        {
            var host = new TestHost();
            PluginContext.Log = host;
            PluginContext.Integration = host;
            return host;
        }

        public void Info(string message) => Lines.Add(message);

        public void Error(string message) => Lines.Add("ERROR " + message);

        public void Error(string message, Exception exception) => Lines.Add("ERROR " + message + " " + exception);

        public string GetDataStorageDirectoryPath() => DataDirectory;
    }
}
