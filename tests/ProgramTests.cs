/*
 * Runs the built program as a child process and checks its report text and exit code against
 * registry keys and files each test prepares. Tests seed LocalMachine keys through WriteKey, then
 * Run creates a new directory holding empty files, starts the program there and returns its
 * standard output. Dispose deletes the SYSTEM and SOFTWARE trees that WriteKey may have created.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace WannaCry.Verify.Tests
{
    // Each test starts the built Program.exe in a fresh working directory, with standard input
    // closed, against a Mono registry in a temporary folder; the keys are removed after each.
    public class ProgramTests : IDisposable
    {
        // Mono reads MONO_REGISTRY_PATH once, at the first registry call, so it is set before any.
        static ProgramTests()
        {
            // The folder is named by a new GUID, so each test run starts with an empty registry;
            // child processes inherit this variable unless Run overrides it.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()));
        }

        public void Dispose()
        {
            // Passing false makes a missing tree no error, so Dispose also works after tests that
            // wrote one key or none.
            Registry.LocalMachine.DeleteSubKeyTree("SYSTEM", false);
            Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE", false);
        }

        /// <summary>
        /// Every value gets the data "x"; the expected output shows only value names.
        /// </summary>
        static void WriteKey(string name, params string[] valueNames)
        {
            using (var key = Registry.LocalMachine.CreateSubKey(name))
                foreach (var valueName in valueNames)
                    key.SetValue(valueName, "x");
        }

        /// <summary>
        /// Each file name, backslashes included, becomes one empty file directly in the new
        /// directory, since a backslash is not a path separator on Linux.
        /// </summary>
        static string Run(out int exitCode, string registryPath = null, params string[] files)
        {
            var directory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            foreach (var file in files)
                File.WriteAllText(Path.Combine(directory, file), "");

            var info = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Program.exe"))
            {
                WorkingDirectory = directory,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            // A fixed user name keeps the expected c5.wnry path, which contains tester,
            // predictable.
            info.EnvironmentVariables["UserName"] = "tester";
            if (registryPath != null)
                info.EnvironmentVariables["MONO_REGISTRY_PATH"] = registryPath;

            using (var process = Process.Start(info))
            {
                // Closing input first lets any read from standard input see end of stream instead
                // of waiting.
                process.StandardInput.Close();
                // Reading all output before WaitForExit keeps a full pipe from blocking the child.
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                exitCode = process.ExitCode;
                return output;
            }
        }

        [Fact]
        public void CleanMachineFindsNothing()
        {
            Assert.Equal("Windows Service 'mssecsvc2.0' não localizado\nRegistro WanaCrypt0r não localizado\nRegistro WanaCrypt0r não localizado\n" +
                "Arquivo mssecsvc.exe não existente.\nArquivo c5.wnry não existente.\nArquivo @WanaDecryptor@.exe não existente.\nArquivo tasksche.exe não existente.\n",
                Run(out var exitCode));
            Assert.Equal(0, exitCode);
        }

        [Fact]
        public void InfectedMachineFindsEveryTrace()
        {
            WriteKey(@"SYSTEM\CurrentControlSet\Services\mssecsvc2.0", "ImagePath", "DisplayName");
            WriteKey(@"SOFTWARE\WanaCrypt0r", "wd");

            var output = Run(out _, null, @"C:\\Windows\mssecsvc.exe", @"C:\\Users\tester\AppData\Local\Temp\c5.wnry", @"C:\\@WanaDecryptor@.exe", @"C:\\Windows\tasksche.exe");

            // The registry gives no order for a key's value names.
            Assert.Matches("^Windows Service 'mssecsvc2.0' localizado\n###Registro WanaCrypt0r localizado:\n(ImagePath\nDisplayName|DisplayName\nImagePath)\n###Registro WanaCrypt0r localizado:\nwd\n" +
                "Arquivo mssecsvc.exe existente.\nArquivo c5.wnry existente.\nArquivo @WanaDecryptor@.exe existente.\nArquivo tasksche.exe existente.\n$", output);
        }

        [Fact]
        public void ServiceKeyWithoutValuesPrintsNoRegistryLine()
        {
            // With no values, the service is found but the first registry line reports not found.
            WriteKey(@"SYSTEM\CurrentControlSet\Services\mssecsvc2.0");

            Assert.StartsWith("Windows Service 'mssecsvc2.0' localizado\nRegistro WanaCrypt0r não localizado\nArquivo", Run(out _));
        }

        [Fact]
        public void UnusableRegistryReportsTheError()
        {
            // GetTempFileName creates a file, so the registry path names a file rather than a
            // folder.
            Assert.StartsWith("###ERRO: ", Run(out var exitCode, Path.GetTempFileName()));
            Assert.NotEqual(0, exitCode);
        }
    }
}
