/*
 * Checks the folders the two GlobalManager instances open invoice.db in, that info and error logs
 * go to separate files, and the network helpers.
 */
using System;
using System.IO;
using System.Net;
using Xunit;

namespace veltelix.Tests
{
    public class InfrastructureTests
    {
        [Fact]
        public void LocalDalsPointAtTheBaseAndTheParentDataBaseFolders()
        {
            string baseDir = AppDomain.CurrentDomain.BaseDirectory;
            // This runs outside Sandbox, so the base folder is the test output itself.
            Assert.Contains("data source=" + Path.Combine(baseDir, "DataBase\\invoice.db") + ";", GlobalManager.instance.GetLocalDAL().ConnectionString);
            // The trailing separator is trimmed first, because GetDirectoryName on a path ending
            // in one returns the same folder.
            string parent = Path.GetDirectoryName(baseDir.TrimEnd(Path.DirectorySeparatorChar));
            Assert.Contains("data source=" + Path.Combine(parent, "DataBase\\invoice.db") + ";", GlobalManager.instanceClient.GetLocalDAL(1).ConnectionString);
        }

        [Fact]
        public void InfoAndErrorsGoToTheirLogFiles()
        {
            Sandbox.Run(() =>
            {
                LogHelper.WriteLog("collect started 42");
                // The exception message is expected in error.log beside the text.
                LogHelper.ErrorLog("upload failed 42", new InvalidOperationException("no reply"));
                string info = File.ReadAllText(Sandbox.Dir + "Log/info.log");
                string error = File.ReadAllText(Sandbox.Dir + "Log/error.log");
                Assert.Contains("collect started 42", info);
                Assert.DoesNotContain("upload failed 42", info);
                Assert.Contains("upload failed 42", error);
                Assert.Contains("no reply", error);
            });
        }

        [Fact]
        public void TheLanAddressAndTheConnectedStateComeFromTheUpInterfaces()
        {
            Sandbox.Run(() =>
            {
                // Needs an interface that is up with a non-loopback address on the host running
                // the tests.
                Assert.False(IPAddress.IsLoopback(IPAddress.Parse(NetWorkHelper.GetAddressIP())));
                Assert.True(Global.GetInternetStatus());
            });
        }
    }
}
