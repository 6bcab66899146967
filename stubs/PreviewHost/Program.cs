// Stand-in for Windows' preview host, which is not on this machine. It finds the preview handler
// registered for a file's extension, loads it, hands it the file and a window, and shows the
// preview. Usage: mono PreviewHost.exe <file>
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using SharpShell.SharpPreviewHandler;

namespace PreviewHost
{
    public static class Program
    {
        private const string PreviewShellExtGuid = "{8895b1c6-b41f-4c1c-a562-0d564250836f}";

        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: PreviewHost <file>");
                return 2;
            }
            string filePath = Path.GetFullPath(args[0]);
            string extension = Path.GetExtension(filePath);

            string clsid;
            using (var shellEx = Registry.ClassesRoot.OpenSubKey($@"{extension}\shellex\{PreviewShellExtGuid}"))
                clsid = shellEx?.GetValue("") as string;
            if (clsid == null)
            {
                Console.Error.WriteLine($"No preview handler is registered for {extension}.");
                return 1;
            }

            string className, codeBase;
            using (var inproc = Registry.ClassesRoot.OpenSubKey($@"CLSID\{clsid}\InprocServer32"))
            {
                className = (string)inproc.GetValue("Class");
                codeBase = (string)inproc.GetValue("CodeBase");
            }

            var handler = Assembly.LoadFrom(new Uri(codeBase).LocalPath).CreateInstance(className);
            var form = new Form { Text = Path.GetFileName(filePath), ClientSize = new Size(480, 640) };
            ((IInitializeWithFile)handler).Initialize(filePath, 0);
            ((IPreviewHandler)handler).SetWindow(form.Handle, form.ClientRectangle);
            ((IPreviewHandler)handler).DoPreview();
            Application.Run(form);
            return 0;
        }
    }
}
