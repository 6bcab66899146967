// Stand-in for the SharpShell library, which NuGet does not serve here: only the members that
// src/ and the stand-in preview host call. There is no COM on this machine, so the host calls the
// two interfaces directly instead of through the Windows shell.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SharpShell.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public class DisplayNameAttribute : Attribute
    {
        public DisplayNameAttribute(string displayName) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class PreviewHandlerAttribute : Attribute { }
}

namespace SharpShell.SharpPreviewHandler
{
    /// <summary>As Windows' IInitializeWithFile: the host hands the handler the file to show.</summary>
    public interface IInitializeWithFile
    {
        void Initialize(string pszFilePath, uint grfMode);
    }

    /// <summary>As Windows' IPreviewHandler: the host's window and rectangle, then the preview.</summary>
    public interface IPreviewHandler
    {
        void SetWindow(IntPtr hwnd, Rectangle prc);
        void DoPreview();
    }

    public class PreviewHandlerControl : UserControl { }

    public abstract class SharpPreviewHandler : IInitializeWithFile, IPreviewHandler
    {
        private IntPtr _parentHandle;
        private Rectangle _bounds;

        protected string SelectedFilePath { get; private set; }

        protected abstract PreviewHandlerControl DoPreview();

        void IInitializeWithFile.Initialize(string pszFilePath, uint grfMode) => SelectedFilePath = pszFilePath;

        void IPreviewHandler.SetWindow(IntPtr hwnd, Rectangle prc)
        {
            _parentHandle = hwnd;
            _bounds = prc;
        }

        void IPreviewHandler.DoPreview()
        {
            var control = DoPreview();
            control.Bounds = _bounds;
            Control.FromHandle(_parentHandle).Controls.Add(control);
        }
    }
}
