using System;
using System.IO;
using Example;
using Firebase.Database;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Each test: a fresh data folder, a fresh server (which outlives a restart of the game), and a new host (which resets the engine and
    /// the game's statics) started as a phone. Game time moves by frames.</summary>
    public abstract class HostTest : IDisposable
    {
        protected readonly string dataDir = Path.Combine(Path.GetTempPath(), "piano-tests", Guid.NewGuid().ToString("N"));

        /// <summary>Starts the game (again, keeping the data folder) with seeded lanes.</summary>
        protected Host Start(int versionCode = 49)
        {
            FirebaseDatabase.Reset();
            return new Host(dataDir, versionCode, seed: 1);
        }

        public void Dispose()
        {
            try { Directory.Delete(dataDir, true); } catch (IOException) { }
        }
    }
}
