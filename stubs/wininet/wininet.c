/* Stand-in for Windows' WININET: InternetGetConnectedState, the one call TalnoLor makes, always
   reports a LAN connection. Built as libWININET.so, where Mono looks for "WININET". */
int InternetGetConnectedState(int *flags, int reserved)
{
    *flags = 0x2; /* INTERNET_CONNECTION_LAN */
    return 1;
}
