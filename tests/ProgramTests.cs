/*
 * Tests a console program that removes a registration from the registry and from SSL port
 * bindings. Each Main test prepares registry keys, and sometimes a temporary bindings file, then
 * runs the built executable under mono. It then checks the printed output, the registry and the
 * file. The other two tests call Program's static methods directly. Most tests change machine-wide
 * registry or certificate store state rather than per-test copies.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Win32;
using Xunit;

namespace TelmeVan.Tests
{
    public class ProgramTests
    {
        private const string RegistrationKey = "SOFTWARE\\Symelor\\SymelorSign";
        private static readonly string OutputDir = AppDomain.CurrentDomain.BaseDirectory;

        private static string RunProgram(string bindings)
        {
            var info = new ProcessStartInfo("mono", "\"" + Path.Combine(OutputDir, "TelmeVan.exe") + "\"")
                       {RedirectStandardOutput = true, UseShellExecute = false};
            // The stubs directory, four levels above the output directory, goes first on the
            // colon-separated PATH, so any command the program runs by name is looked up there
            // before the system directories.
            info.EnvironmentVariables["PATH"] = Path.GetFullPath(Path.Combine(OutputDir, "../../../../stubs")) + ":" + info.EnvironmentVariables["PATH"];
            info.EnvironmentVariables["NETSH_SSLCERT"] = bindings;
            using (Process process = Process.Start(info))
            {
                // Reading all output before WaitForExit keeps the child from blocking on a full
                // stdout pipe.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        private static int CountInStore(string thumbprint)
        {
            var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadOnly);
            // Passing false for validOnly counts expired or untrusted certificates as well.
            int count = store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false).Count;
            store.Close();
            return count;
        }

        [Fact]
        public void MainUnregistersAndPrintsFinished()
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(RegistrationKey))
            {
                key.SetValue("Port", "8443");
            }
            using (Registry.ClassesRoot.CreateSubKey("kabasign\\shell\\open\\command")) { }
            string bindings = Path.GetTempFileName();
            File.WriteAllText(bindings, "0.0.0.0:8443 aa\n0.0.0.0:9443 bb\n");

            Assert.Contains("Finished", RunProgram(bindings));
            // Only the binding for the registered port 8443 is dropped, and the 9443 line stays
            // byte for byte.
            Assert.Equal("0.0.0.0:9443 bb\n", File.ReadAllText(bindings));
            Assert.Null(Registry.LocalMachine.OpenSubKey(RegistrationKey));
            // The parent keys must survive: only the registration subkey and the shell subtree are
            // removed.
            Assert.NotNull(Registry.LocalMachine.OpenSubKey("SOFTWARE\\Symelor"));
            Assert.Null(Registry.ClassesRoot.OpenSubKey("kabasign\\shell"));
            Assert.NotNull(Registry.ClassesRoot.OpenSubKey("kabasign"));
        }

        [Fact]
        public void MainWithoutRegistrationPrintsTheException()
        {
            // Passing false skips the error when the key is already absent.
            Registry.LocalMachine.DeleteSubKeyTree(RegistrationKey, false);
            using (Registry.ClassesRoot.CreateSubKey("kabasign\\shell\\open\\command")) { }

            string output = RunProgram(Path.GetTempFileName());
            Assert.Contains("Exception", output);
            Assert.DoesNotContain("Finished", output);
            Assert.NotNull(Registry.ClassesRoot.OpenSubKey("kabasign\\shell"));
        }

        [Fact]
        public void RemoveCertificateRemovesOnlyTheGivenThumbprint()
        {
            var cert = new X509Certificate2(Path.Combine(OutputDir, "test.cer"));
            var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadWrite);
            store.Add(cert);
            store.Close();

            // A thumbprint that matches nothing in the store leaves the count at 1, and the
            // lowercase form shows matching ignores case.
            Program.RemoveCertificate("18d30d77fad35d1b5b8cf6de33a8365534263c3f");
            Assert.Equal(1, CountInStore(cert.Thumbprint));
            Program.RemoveCertificate(cert.Thumbprint.ToLowerInvariant());
            Assert.Equal(0, CountInStore(cert.Thumbprint));
        }

        [Fact]
        public void UnRegisterSslCertRejectsPortOutsideRange()
        {
            // 65536 is one past the highest TCP port, 65535.
            Assert.Equal(-1, Program.UnRegisterSslCert("65536"));
        }
    }
}
