using System;
using System.IO;
using UnityEngine;
using Xunit;

// The engine stand-in keeps one global world, as Unity does: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Each test starts from an empty world, with its own data folder.</summary>
    public abstract class World : IDisposable
    {
        protected readonly string dataFolder = Path.Combine(Path.GetTempPath(), "designer-tests-" + Guid.NewGuid().ToString("N"));

        protected World()
        {
            Engine.Reset();
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dataFolder);
        }

        public void Dispose()
        {
            Engine.Reset();
            if (Directory.Exists(dataFolder)) Directory.Delete(dataFolder, true);
        }
    }
}
