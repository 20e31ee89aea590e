/*
 * Toggles a keyboard through a COM object created from a fixed class id, calling its Toggle method
 * with a null window handle. If any step throws, it launches osk.exe instead, and prints the error
 * should that also fail.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace TouchKeyboardApp
{
    class Program
    {
        [ComImport]
        [Guid("37c994e7-432b-4834-a2f7-dce1f13b834b")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        interface ITipInvocation
        {
            void Toggle(IntPtr hwnd);
        }

        static void Main()
        {
            ToggleTouchKeyboard();
        }

        static void ToggleTouchKeyboard()
        {
            try
            {
                Guid clsid = new Guid("4ce576fa-83dc-4F88-951c-9d0782b4e376");
                Type type = Type.GetTypeFromCLSID(clsid);
                // The cast throws if the object does not implement the interface id declared
                // above, and the bare catch then falls back to osk.exe.
                ITipInvocation tipInvocation = (ITipInvocation)Activator.CreateInstance(type);
                tipInvocation.Toggle(IntPtr.Zero);
                // Releases the wrapper's COM reference now rather than at finalization.
                Marshal.ReleaseComObject(tipInvocation);
            }
            catch
            {
                try
                {
                    Process.Start("osk.exe");
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Failed to open the on-screen keyboard: " + ex.Message);
                }
            }
        }
    }
}
