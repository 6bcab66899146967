/*
 * Writes and removes the registry entries that let Windows load the preview handler class from
 * this managed assembly and use it for .twb and .twbx files. Install runs the base step and then
 * RegisterAll; Rollback and Uninstall run their base step and then UnregisterAll; Commit only
 * delegates. RegisterAll builds the CLSID, InprocServer32 and version subkeys, a ProgID that maps
 * back to the CLSID, a value under the machine-wide PreviewHandlers key, and a shellex subkey for
 * each extension. UnregisterAll removes the same entries, with each step wrapped so that one
 * failure does not stop the others.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using Microsoft.Win32;
using SharpShell.SharpPreviewHandler;

namespace TableauPreviewHandler
{
    /// <summary>
    /// Custom installer that registers and unregisters the COM preview handler
    /// and the Windows Preview Handler host registry entries.
    /// </summary>
    [System.ComponentModel.RunInstaller(true)]
    public class TableauHandlerInstaller : Installer
    {
        // Must match the GUID on the class
        private const string HandlerGuid =
            "{8F3A1B2C-4D5E-6F7A-8B9C-0D1E2F3A4B5C}";

        // Preview handler shell extension key and Windows Preview Host AppID
        private const string PreviewShellExtGuid =
            "{8895b1c6-b41f-4c1c-a562-0d564250836f}";
        /// <summary>
        /// Written as the AppID value on the class's CLSID key in RegisterAll.
        /// </summary>
        private const string PrevHostAppId =
            "{6d2b5079-2f0b-48dd-ab7f-97cec514d30b}";

        /// <summary>
        /// Base step first, then the registry writes; an exception from RegisterAll leaves Install,
        /// and the installer framework then runs Rollback.
        /// </summary>
        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);
            RegisterAll();
        }

        /// <summary>
        /// The registry is written during Install, so Commit adds nothing.
        /// </summary>
        public override void Commit(IDictionary savedState)
        {
            base.Commit(savedState);
        }

        public override void Rollback(IDictionary savedState)
        {
            base.Rollback(savedState);
            // Because every deletion ignores missing keys, this also clears a registration that
            // RegisterAll left half written.
            UnregisterAll();
        }

        public override void Uninstall(IDictionary savedState)
        {
            base.Uninstall(savedState);
            UnregisterAll();
        }

        /// <summary>
        /// Writes the InprocServer32 entries explicitly
        /// to ensure the AppID and PreviewHost entries are correct.
        /// </summary>
        private void RegisterAll()
        {
            var asm = this.GetType().Assembly;
            string assemblyPath = new Uri(asm.Location).AbsoluteUri;
            string assemblyFullName = asm.GetName().FullName;
            string assemblyVersion = asm.GetName().Version.ToString();

            // ── CLSID root key ────────────────────────────────────────
            using (var clsid = Registry.ClassesRoot.CreateSubKey(
                $@"CLSID\{HandlerGuid}"))
            {
                // The default value is the ProgID name, the same string used for the key created
                // further down.
                clsid?.SetValue("", "TableauPreviewHandler.TableauPreviewHandler");
                clsid?.SetValue("AppID", PrevHostAppId);
            }

            using (var inproc = Registry.ClassesRoot.CreateSubKey(
                $@"CLSID\{HandlerGuid}\InprocServer32"))
            {
                // With mscoree.dll as the server, COM starts the runtime, which creates the type
                // named in Class from the Assembly and CodeBase values; CreateSubKey can return
                // null, and ?. then silently skips the value.
                inproc?.SetValue("", "mscoree.dll");
                inproc?.SetValue("ThreadingModel", "Both");
                inproc?.SetValue("Class", "TableauPreviewHandler.TableauPreviewHandler");
                inproc?.SetValue("Assembly", assemblyFullName);
                inproc?.SetValue("RuntimeVersion", "v4.0.30319");
                inproc?.SetValue("CodeBase", assemblyPath);
            }

            // Repeats the load values under a subkey named by the assembly version.
            using (var inprocVer = Registry.ClassesRoot.CreateSubKey(
                $@"CLSID\{HandlerGuid}\InprocServer32\{assemblyVersion}"))
            {
                inprocVer?.SetValue("Class", "TableauPreviewHandler.TableauPreviewHandler");
                inprocVer?.SetValue("Assembly", assemblyFullName);
                inprocVer?.SetValue("RuntimeVersion", "v4.0.30319");
                inprocVer?.SetValue("CodeBase", assemblyPath);
            }

            // ── ProgID handlers registrations ──────────────────────────
            using (var progId = Registry.ClassesRoot.CreateSubKey(
                "TableauPreviewHandler.TableauPreviewHandler"))
            {
                progId?.SetValue("", "TableauPreviewHandler.TableauPreviewHandler");
            }

            // Explicitly map the ProgID back to the CLSID
            using (var clsidMap = Registry.ClassesRoot.CreateSubKey(
                @"TableauPreviewHandler.TableauPreviewHandler\CLSID"))
            {
                // Points the ProgID back at the same CLSID, so both lookup directions agree.
                clsidMap?.SetValue("", HandlerGuid);
            }

            // ── Preview Handler host registration ──────────────────────
            using (var previewHost = Registry.LocalMachine.CreateSubKey(
                @"SOFTWARE\Microsoft\Windows\CurrentVersion\PreviewHandlers"))
            {
                // The value name is the CLSID and its data is the display name.
                previewHost?.SetValue(HandlerGuid, "Tableau Workbook Preview Handler");
            }

            // ── Extension associations ────────────────────────────────
            using (var twb = Registry.ClassesRoot.CreateSubKey(
                $@".twb\shellex\{PreviewShellExtGuid}"))
                twb?.SetValue("", HandlerGuid);

            // Each extension key's default value is set to the handler CLSID, replacing whatever
            // was there before.
            using (var twbx = Registry.ClassesRoot.CreateSubKey(
                $@".twbx\shellex\{PreviewShellExtGuid}"))
                twbx?.SetValue("", HandlerGuid);
        }

        /// <summary>
        /// Deletes keys in the classes root, but under PreviewHandlers only removes the value named
        /// by HandlerGuid and leaves the key itself.
        /// </summary>
        private void UnregisterAll()
        {
            Try(() =>
            {
                Registry.ClassesRoot.DeleteSubKeyTree(
                    $@"CLSID\{HandlerGuid}", throwOnMissingSubKey: false);
            });

            Try(() =>
            {
                Registry.ClassesRoot.DeleteSubKeyTree(
                    "TableauPreviewHandler.TableauPreviewHandler",
                    throwOnMissingSubKey: false);
            });

            Try(() =>
            {
                Registry.ClassesRoot.DeleteSubKeyTree(
                    $@".twb\shellex\{PreviewShellExtGuid}",
                    throwOnMissingSubKey: false);
            });

            Try(() =>
            {
                Registry.ClassesRoot.DeleteSubKeyTree(
                    $@".twbx\shellex\{PreviewShellExtGuid}",
                    throwOnMissingSubKey: false);
            });

            Try(() =>
            {
                using (var ph = Registry.LocalMachine.OpenSubKey(
                    @"SOFTWARE\Microsoft\Windows\CurrentVersion\PreviewHandlers",
                    writable: true))
                {
                    ph?.DeleteValue(HandlerGuid, throwOnMissingValue: false);
                }
            });
        }

        /// <summary>
        /// Swallows every exception, so later steps still run and no uninstall failure reaches the
        /// caller.
        /// </summary>
        private static void Try(Action a)
        {
            try { a(); } catch { /* best-effort uninstall */ }
        }
    }
}
