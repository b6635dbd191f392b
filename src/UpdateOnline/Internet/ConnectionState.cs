/*
 * Bit flags for connection modes and states; each value is a power of two, so several can combine
 * in one int.
 */
using System;

namespace Perfect.UpdateOnline.Internet
{
    [Flags]
    enum ConnectionState : int
    {
        INTERNET_CONNECTION_MODEM = 1,
        INTERNET_CONNECTION_LAN = 2,
        INTERNET_CONNECTION_PROXY = 4,
        INTERNET_RAS_INSTALLED = 16,
        INTERNET_CONNECTION_OFFLINE = 32,
        INTERNET_CONNECTION_CONFIGURED = 64,
    }
}
