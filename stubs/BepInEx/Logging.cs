// Stands in for BepInEx's logging: a named source printing to the console.
namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string _sourceName;

        public ManualLogSource(string sourceName)
        {
            _sourceName = sourceName;
        }

        public void LogInfo(object data) => Write("Info", data);
        public void LogWarning(object data) => Write("Warning", data);
        public void LogError(object data) => Write("Error", data);

        // The game's global Console hides System.Console.
        private void Write(string level, object data) => System.Console.WriteLine($"[{level,-7}:{_sourceName}] {data}");
    }
}
