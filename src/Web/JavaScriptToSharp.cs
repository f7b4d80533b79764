/*
 * Exposes a public MessageShow method to COM clients through an automatically generated dual class
 * interface.
 */
using System.Runtime.InteropServices;

namespace AlvoLio.Web
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class JavaScriptToSharp
    {

        public void MessageShow(string text)
        {

        }

    }
}
