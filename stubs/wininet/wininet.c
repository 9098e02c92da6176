/* Stand-in for Windows' wininet.dll under Mono: only InternetGetConnectedState, the one call that
   FrmPrincipal.IsConnected makes. As on Windows, the machine counts as connected when a network
   interface other than loopback is up. Built to libwininet.so beside ServerTelmeTro.exe. */
#include <stddef.h>
#include <ifaddrs.h>
#include <net/if.h>

int InternetGetConnectedState(int *description, int reserved)
{
    struct ifaddrs *lista, *i;
    int conectado = 0;
    (void)reserved;
    *description = 0;
    if (getifaddrs(&lista) != 0)
        return 0;
    for (i = lista; i != NULL; i = i->ifa_next)
        if ((i->ifa_flags & IFF_UP) && !(i->ifa_flags & IFF_LOOPBACK))
            conectado = 1;
    freeifaddrs(lista);
    if (conectado)
        *description = 0x02; /* INTERNET_CONNECTION_LAN */
    return conectado;
}
