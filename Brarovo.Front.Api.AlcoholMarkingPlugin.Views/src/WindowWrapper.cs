/*
 * Exposes the window handle passed to the constructor, unchanged, through the Windows Forms
 * IWin32Window interface, so it can be used wherever that interface is expected.
 */
using System.Windows.Forms;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Views
{
    /// <summary>
    /// Обертка над WPF хэндлом
    /// </summary>
    public sealed class WindowWrapper : IWin32Window
    {
        public WindowWrapper(System.IntPtr handle)

        {
            Handle = handle;
        }

        public System.IntPtr Handle { get; }
    }
}
