/*
 * Holds one string in a struct whose field marshals to native code as a pointer to null-terminated
 * UTF-16 text.
 */
namespace App.Interop
{
    internal struct WideText
    {
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)]
        private string text;

        public WideText(string value) => text = value;

        public string get_Text() => text;

        public void set_Text(string value) => text = value;
    }
}
