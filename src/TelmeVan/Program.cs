/*
 * Uninstalls from the local machine in three steps. It deletes every certificate with a fixed
 * thumbprint from the machine's personal store, then removes the netsh SSL binding for the port
 * stored in the registry, then deletes that registry key and a shell key under classes root. Main
 * runs the steps in that order inside one try, so the first exception stops the rest and is
 * printed instead of "Finished".
 */
using System;
using System.Diagnostics;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Microsoft.Win32;

namespace TelmeVan
{
    internal class Program
    {
        public static int UnRegisterSslCert(string port)
        {
            ushort portNumber;
            // A null port or one outside 0 to 65535 returns -1 and starts no process.
            if (!ushort.TryParse(port, out portNumber))
            {
                return -1;
            }
            string delete = "http delete sslcert ipport=0.0.0.0:" + portNumber;
            using (Process process = Process.Start(new ProcessStartInfo("netsh", delete)
                                                   {RedirectStandardOutput = true, UseShellExecute = false, CreateNoWindow = true}))
            {
                // The output is drained before WaitForExit so a full redirected pipe cannot stop
                // netsh from exiting. Main ignores the exit code.
                while (!process.StandardOutput.EndOfStream)
                {
                    process.StandardOutput.ReadLine();
                }

                process.WaitForExit();
                return process.ExitCode;
            }
        }

        public static void RemoveCertificate(string certThumbprint)
        {
            var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            // IncludeArchived lets archived copies match too. Passing false for validOnly also
            // removes expired or untrusted matches.
            store.Open(OpenFlags.ReadWrite | OpenFlags.IncludeArchived);
            foreach (X509Certificate2 c in store.Certificates.Find(X509FindType.FindByThumbprint, certThumbprint, false))
            {
                store.Remove(c);
            }
            store.Close();
        }

        private static void DeleteRegKey(string keyName, string parentKeyName, RegistryKey root)
        {
            using (RegistryKey parentKey = root.OpenSubKey(parentKeyName, true))
            {
                // A missing parent is skipped by ?. and a missing child by the false argument, so
                // a rerun does not throw here.
                parentKey?.DeleteSubKeyTree(keyName, false);
            }
        }

        private static void Main(string[] args)
        {
            string thumb = "18d30d77fad35d1b5b8cf6de33a8365534263c3f";
            try
            {
                RemoveCertificate(thumb);
                // Read the port, and close its key, before the key is deleted below; a missing key
                // throws here and skips the remaining deletions, a missing value runs no netsh.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Symelor\\SymelorSign"))
                {
                    UnRegisterSslCert((string) key.GetValue("Port"));
                }
                DeleteRegKey("SymelorSign", "SOFTWARE\\Symelor", Registry.LocalMachine);
                DeleteRegKey("shell", "kabasign", Registry.ClassesRoot);
            } catch (Exception e)
            {
                Console.WriteLine(e);
                // Keeps the error on screen briefly before the console closes.
                Thread.Sleep(2000);

                return;
            }
            Console.WriteLine("Finished");
            Thread.Sleep(1000);
        }
    }
}
