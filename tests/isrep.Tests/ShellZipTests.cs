using System;
using System.IO;
using System.IO.Compression;
using SOLLAVIK.ISR.Common;
using Xunit;

namespace isrep.Tests
{
    public class ShellZipTests
    {
        [Fact]
        public void EmptyZipFileOpensWithNoEntries()
        {
            String zipPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".zip");
            try
            {
                ShellZip.createEmptyZipFile(zipPath);
                using (ZipArchive archive = ZipFile.OpenRead(zipPath))
                {
                    Assert.Empty(archive.Entries);
                }
            }
            finally
            {
                File.Delete(zipPath);
            }
        }
    }
}
