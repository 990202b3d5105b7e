using System;
using System.IO;
using System.Runtime.InteropServices;
using ELVAZO.NetworkClient.FileMaker;
using Xunit;

namespace ELVAZO.NetworkClient.Tests.Office
{
    // Ohne Excel/Access endet der Export in der NotSupportedException mit der eigenen Meldung (der Client
    // zeigt sie an); danach geht ein CSV-Export im selben Prozess. Excel wird über die ole32-Attrappe
    // (stubs/ole32) erzeugt: sie wird hier per Pfad geladen, damit mono sie unter ihrem Namen findet.
    public class OfficeExportTests
    {
        [DllImport("libc")]
        private static extern IntPtr dlopen(string file, int mode);

        [Theory]
        [InlineData("XLSX", "Microsoft Excel nicht installiert")]
        [InlineData("ACCDB", "Microsoft Access nicht installiert")]
        public void EndsInOwnMessageThenCsvStillWorks(string type, string message)
        {
            Assert.NotEqual(IntPtr.Zero, dlopen(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "libole32.so"), 2));
            string src = Path.GetTempFileName(), dst = Path.GetTempFileName();
            try
            {
                File.WriteAllLines(src, new[] { "PCA\t1\t4\tA\tName", "PCD\tAbc" });
                using (ITargetFile target = TargetFileFactory.GetInstance(type))
                {
                    Assert.Contains(message, Assert.Throws<NotSupportedException>(() => target.Init(dst, "PGM1", "@A")).Message);
                }
                using (ITargetFile target = TargetFileFactory.GetInstance("CSV"))
                {
                    target.Init(dst, "PGM1", "@A");
                    FileConverter.ConvertFile(src, target);
                }
                Assert.Equal("\"Name\"\n\"Abc\"\n", File.ReadAllText(dst).Replace("\r\n", "\n"));
            }
            finally
            {
                File.Delete(src);
                File.Delete(dst);
            }
        }
    }
}
