using System;

namespace PelroTo.Tests
{
    /// <summary>
    /// Each test gets its own stand-in and session, connected to the cluster.
    /// </summary>
    public abstract class ModuleTest : IDisposable
    {
        protected readonly ModuleSession S = new ModuleSession();

        public void Dispose() => S.Dispose();
    }
}
