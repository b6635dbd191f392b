/* Stand-in for wininet.dll's InternetGetConnectedState, which Linux lacks: built into libwininet.so,
   which Mono loads for DllImport("wininet.dll"). Connected, through a LAN, when a network interface
   other than loopback is up. */
#include <ifaddrs.h>
#include <net/if.h>

#define INTERNET_CONNECTION_LAN 2

int InternetGetConnectedState(int *flags, int reserved)
{
    struct ifaddrs *list, *item;
    int connected = 0;

    if (getifaddrs(&list) != 0)
        return 0;
    for (item = list; item; item = item->ifa_next)
        if ((item->ifa_flags & IFF_UP) && !(item->ifa_flags & IFF_LOOPBACK))
            connected = 1;
    freeifaddrs(list);
    *flags = connected ? INTERNET_CONNECTION_LAN : 0;
    return connected;
}
