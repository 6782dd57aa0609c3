using System;
using System.IO;
using Xunit;

// The launcher keeps its log and config paths in statics, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Temp {
    public static string Dir() {
        string d = Path.Combine(Path.GetTempPath(), "launcher-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(d);
        return d;
    }
}
