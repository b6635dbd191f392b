/*
 * Asks the Windows WinINet API whether the machine has an internet connection, returning its
 * answer and ignoring the connection flags it fills in.
 */
using System.Runtime.InteropServices;

namespace Perfect.UpdateOnline.Internet
{
    public class Internet
    {
        [DllImport("wininet.dll", EntryPoint = "InternetGetConnectedState", CharSet = CharSet.Auto)]
        private extern static bool InternetGetConnectedState(ref ConnectionState lpdwFlags, int dwReserved);


        public static bool IsConnectedToInternet()
        {
            ConnectionState desc = 0;
            return InternetGetConnectedState(ref desc, 0);
        }
    }
}
