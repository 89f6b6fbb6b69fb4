using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Client.Tests
{
    // Base of every test: a fresh engine, NGUI and FMOD state, and PlayerPrefs in a folder of the test's own.
    public abstract class EngineTest : IDisposable
    {
        protected EngineTest()
        {
            StandInHost.Reset();
            NGUIStandInHost.Reset();
            FMODUnity.FMODHost.Reset();
            StandInHost.PersistentDataPath = Path.Combine(Path.GetTempPath(), "client-tests", Guid.NewGuid().ToString("N"));
        }

        public virtual void Dispose()
        {
            StandInHost.Reset();
            NGUIStandInHost.Reset();
        }
    }
}
