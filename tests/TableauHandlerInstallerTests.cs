/*
 * Installs and uninstalls through InstallUtil.Program.Main, which loads the given assembly,
 * creates each exported Installer marked [RunInstaller(true)] and runs Install then Commit, or
 * Uninstall with /u, and reads the results straight from the registry. The tests share the
 * machine's registry, so each must leave it unregistered: InstallWritesEveryKey uninstalls in a
 * finally, and the other two end by checking through AssertUnregistered that uninstall or rollback
 * removed everything.
 */
using System;
using System.Collections;
using Microsoft.Win32;
using Xunit;

namespace TableauPreviewHandler.Tests
{
    /// <summary>Runs on Mono's registry, as the stand-in InstallUtil drives the installer.</summary>
    public class TableauHandlerInstallerTests
    {
        /// <summary>
        /// Every CLSID key path and the expected shellex and PreviewHandlers values are built from
        /// this one CLSID.
        /// </summary>
        private const string Clsid = "{8F3A1B2C-4D5E-6F7A-8B9C-0D1E2F3A4B5C}";
        private const string ClassName = "TableauPreviewHandler.TableauPreviewHandler";
        /// <summary>
        /// The same subkey name PreviewHost opens under a file extension to find the handler's
        /// CLSID.
        /// </summary>
        private const string ShellEx = @"shellex\{8895b1c6-b41f-4c1c-a562-0d564250836f}";
        /// <summary>
        /// Opened under HKEY_LOCAL_MACHINE, not HKEY_CLASSES_ROOT; uninstall must keep this key and
        /// remove only the handler's value.
        /// </summary>
        private const string PreviewHandlers = @"SOFTWARE\Microsoft\Windows\CurrentVersion\PreviewHandlers";
        /// <summary>
        /// Passed to InstallUtil as its last argument, and expected back as a file URI in the
        /// CodeBase values.
        /// </summary>
        private static readonly string AssemblyPath = typeof(TableauHandlerInstaller).Assembly.Location;

        [Fact]
        public void InstallWritesEveryKey()
        {
            try
            {
                // Exit code 0 means every installer's Install and Commit returned; a throwing
                // Install gives 1 after Rollback.
                Assert.Equal(0, InstallUtil.Program.Main(new[] { AssemblyPath }));

                var assembly = typeof(TableauHandlerInstaller).Assembly.GetName();
                Assert.Equal(ClassName, Value($@"CLSID\{Clsid}", ""));
                Assert.Equal("{6d2b5079-2f0b-48dd-ab7f-97cec514d30b}", Value($@"CLSID\{Clsid}", "AppID"));
                Assert.Equal("mscoree.dll", Value($@"CLSID\{Clsid}\InprocServer32", ""));
                Assert.Equal("Both", Value($@"CLSID\{Clsid}\InprocServer32", "ThreadingModel"));
                // The InprocServer32 key and its subkey named by the assembly version must carry
                // the same four values.
                foreach (var inproc in new[] { $@"CLSID\{Clsid}\InprocServer32", $@"CLSID\{Clsid}\InprocServer32\{assembly.Version}" })
                {
                    Assert.Equal(ClassName, Value(inproc, "Class"));
                    Assert.Equal(assembly.FullName, Value(inproc, "Assembly"));
                    Assert.Equal("v4.0.30319", Value(inproc, "RuntimeVersion"));
                    // Stored as a URI; PreviewHost turns it back into a path with Uri.LocalPath
                    // before loading the class.
                    Assert.Equal(new Uri(AssemblyPath).AbsoluteUri, Value(inproc, "CodeBase"));
                }
                Assert.Equal(ClassName, Value(ClassName, ""));
                Assert.Equal(Clsid, Value($@"{ClassName}\CLSID", ""));
                // Both extensions must point at the same CLSID.
                Assert.Equal(Clsid, Value($@".twb\{ShellEx}", ""));
                Assert.Equal(Clsid, Value($@".twbx\{ShellEx}", ""));
                // A full root path is needed because this value lives under HKEY_LOCAL_MACHINE.
                Assert.Equal("Tableau Workbook Preview Handler",
                    Registry.GetValue($@"HKEY_LOCAL_MACHINE\{PreviewHandlers}", Clsid, null));
            }
            finally
            {
                // Runs even when an assertion fails, so the keys written above do not carry over
                // into other tests.
                InstallUtil.Program.Main(new[] { "/u", AssemblyPath });
            }
        }

        [Fact]
        public void UninstallRemovesEveryKeyButTheSharedPreviewHandlersKey()
        {
            // The install result is not checked; only the uninstall exit code and the end state
            // are.
            InstallUtil.Program.Main(new[] { AssemblyPath });

            Assert.Equal(0, InstallUtil.Program.Main(new[] { "/u", AssemblyPath }));

            AssertUnregistered();
        }

        [Fact]
        public void RollbackRemovesWhatInstallWrote()
        {
            // Calls the installer directly, because Main only rolls back when Install throws.
            var installer = new TableauHandlerInstaller();
            var state = new Hashtable();
            installer.Install(state);

            // Rollback gets the same state Hashtable that Install filled.
            installer.Rollback(state);

            AssertUnregistered();
        }

        /// <summary>
        /// Registry.GetValue gives the null default both when the key is missing and when the value
        /// is.
        /// </summary>
        private static object Value(string classesRootKey, string name) =>
            Registry.GetValue($@"HKEY_CLASSES_ROOT\{classesRootKey}", name, null);

        private static void AssertUnregistered()
        {
            foreach (var key in new[] { $@"CLSID\{Clsid}", ClassName, $@".twb\{ShellEx}", $@".twbx\{ShellEx}" })
                Assert.Null(Registry.ClassesRoot.OpenSubKey(key));
            using (var previewHandlers = Registry.LocalMachine.OpenSubKey(PreviewHandlers))
            {
                // The shared key must survive uninstall; only this handler's value under it is
                // gone.
                Assert.NotNull(previewHandlers);
                Assert.Null(previewHandlers.GetValue(Clsid));
            }
        }
    }
}
