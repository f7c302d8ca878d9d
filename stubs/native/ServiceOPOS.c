/* Stand-in for ServiceOPOS.dll, the OPOS service's logging exports that OPOSLogger calls.
   Each line goes to the file named by SERVICEOPOS_LOG, else ServiceOPOS.log in the working folder. */
#include <stdio.h>
#include <stdlib.h>

static void log_line(const char *kind, const char *msg)
{
    const char *path = getenv("SERVICEOPOS_LOG");
    FILE *f = fopen(path && *path ? path : "ServiceOPOS.log", "a");
    if (!f)
        return;
    if (kind)
        fprintf(f, "%s %s\n", kind, msg ? msg : "");
    fclose(f);
}

void APP_LOGGER_CREATE(void) { log_line(NULL, NULL); }
void APP_VAR_LOG(const char *msg) { log_line("VAR", msg); }
void APP_TEST_LOG(const char *msg) { log_line("TEST", msg); }
