using System;
using System.IO;
using Core;
using Xunit;

namespace dradetro.Tests
{
    public class EngineTests
    {
        [Fact]
        public void LoadThenExecRuns()
        {
            Utils.File.cc100folderProjectFolder = Path.Combine(Path.GetTempPath(), "dradetro-eng-" + Guid.NewGuid().ToString("N"));
            new Modules();
            Modules.Load(false);
            for (int i = 0; i < 3; i++) Modules.Exec();
            foreach (var m in Modules.List) Assert.True(m.status != Module.StatusDef.Error, m.FileName);
        }
    }
}
