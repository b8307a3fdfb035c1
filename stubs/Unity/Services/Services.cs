// Stand-in for Unity Gaming Services (Core, Environments, Analytics): no network, events kept in memory.
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Unity.Services.Core
{
    public class InitializationOptions
    {
        public string EnvironmentName { get; internal set; }
    }

    public static class UnityServices
    {
        // Completes at once: there is no service to reach.
        public static Task InitializeAsync(InitializationOptions options = null) => Task.CompletedTask;
    }
}

namespace Unity.Services.Core.Environments
{
    public static class EnvironmentsOptionsExtensions
    {
        public static Unity.Services.Core.InitializationOptions SetEnvironmentName(this Unity.Services.Core.InitializationOptions options, string environmentName)
        {
            options.EnvironmentName = environmentName;
            return options;
        }
    }
}

namespace Unity.Services.Analytics
{
    public class CustomEvent : IEnumerable<KeyValuePair<string, object>>
    {
        public string Name { get; }
        public Dictionary<string, object> Parameters { get; } = new Dictionary<string, object>();

        public CustomEvent(string name) { Name = name; }

        public void Add(string key, object value) => Parameters[key] = value;

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => Parameters.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class AnalyticsService
    {
        public static AnalyticsService Instance { get; } = new AnalyticsService();

        public bool DataCollectionStarted { get; private set; }

        // Every event recorded, in order, for tests to read.
        public readonly List<CustomEvent> RecordedEvents = new List<CustomEvent>();

        public void StartDataCollection() => DataCollectionStarted = true;

        public void RecordEvent(CustomEvent e) => RecordedEvents.Add(e);
    }
}
