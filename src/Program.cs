/*
 * Checks a Windows machine for traces named after WanaCrypt0r and prints, in Portuguese, whether
 * each was found. It looks for a service named mssecsvc2.0, two registry keys under HKLM and four
 * files on disk. The checks run one after another and share no state. Any exception is printed and
 * then rethrown, which ends the run.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;
using System.ServiceProcess;

namespace WannaCry.Verify
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                // The name match is exact and case-sensitive, and FirstOrDefault returns null when
                // no service matches.
                var mssecsvc = ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == "mssecsvc2.0");
                if (mssecsvc == null)
                    Console.WriteLine("Windows Service 'mssecsvc2.0' não localizado");
                else
                    Console.WriteLine("Windows Service 'mssecsvc2.0' localizado");

                // OpenSubKey opens the key read-only and returns null when it is absent; the using
                // block releases the handle.
                using (var key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\mssecsvc2.0"))
                {
                    if (key == null)
                        Console.WriteLine("Registro WanaCrypt0r não localizado");
                    else
                    {
                        var valueNames = key.GetValueNames();

                        // If the key exists but holds no values, nothing is printed for it.
                        if (valueNames.Length > 0)
                        {
                            Console.WriteLine("###Registro WanaCrypt0r localizado:");

                            for (int i = 0; i < valueNames.Length; i++)
                                Console.WriteLine(valueNames[i]);

                            // Pauses until Enter is pressed, so the listed value names stay on
                            // screen before the later checks print.
                            Console.ReadLine();
                        }
                    }
                }

                using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WanaCrypt0r"))
                {
                    if (key == null)
                        Console.WriteLine("Registro WanaCrypt0r não localizado");
                    else
                    {
                        var valueNames = key.GetValueNames();

                        if (valueNames.Length > 0)
                        {
                            Console.WriteLine("###Registro WanaCrypt0r localizado:");

                            for (int i = 0; i < valueNames.Length; i++)
                                Console.WriteLine(valueNames[i]);

                            Console.ReadLine();
                        }
                    }
                }

                // If UserName is unset, the concatenation below adds nothing, so the path has no
                // user folder segment.
                var username = Environment.GetEnvironmentVariable("UserName");

                var file = @"C:\\Windows\mssecsvc.exe";
                Console.WriteLine(File.Exists(file) ? "Arquivo mssecsvc.exe existente." : "Arquivo mssecsvc.exe não existente.");

                var file2 = @"C:\\Users\" + username + @"\AppData\Local\Temp\c5.wnry";
                Console.WriteLine(File.Exists(file2) ? "Arquivo c5.wnry existente." : "Arquivo c5.wnry não existente.");

                var file3 = @"C:\\@WanaDecryptor@.exe";
                Console.WriteLine(File.Exists(file3) ? "Arquivo @WanaDecryptor@.exe existente." : "Arquivo @WanaDecryptor@.exe não existente.");

                var file4 = @"C:\\Windows\tasksche.exe";
                Console.WriteLine(File.Exists(file4) ? "Arquivo tasksche.exe existente." : "Arquivo tasksche.exe não existente.");
            }
            catch (Exception ex)
            {
                Console.WriteLine("###ERRO: " + ex.ToString());
                // Rethrowing keeps the original stack trace, and the final ReadLine is skipped.
                throw;
            }

            // Keeps the console window open after a successful run.
            Console.ReadLine();
        }
    }
}
