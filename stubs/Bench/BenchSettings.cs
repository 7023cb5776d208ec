using System.IO;
using Newtonsoft.Json.Linq;

namespace Bench
{
    /// <summary>The bench's own settings file (bench.json); each part reads its section.</summary>
    public class BenchSettings
    {
        public JObject Root;

        public static BenchSettings Load(string path)
        {
            return new BenchSettings { Root = JObject.Parse(File.ReadAllText(path)) };
        }

        public JToken this[string section] { get { return Root[section]; } }
    }
}
