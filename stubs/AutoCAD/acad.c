/* Stands in for AutoCAD's native command line: acedCmd, which the plug-in imports from
   "acad.exe", echoes the command and its values as the command line shows them. */
#include <stdio.h>

#define RTNORM 5100
#define RTSTR 5005

struct resbuf {
    struct resbuf *rbnext;
    short restype;
    union {
        char *rstring;
    } resval;
};

int acedCmd(const struct resbuf *rb) {
    printf("Command:");
    for (; rb != NULL; rb = rb->rbnext) {
        if (rb->restype == RTSTR) {
            printf(" %s", rb->resval.rstring);
        }
    }
    printf("\n");
    fflush(stdout);
    return RTNORM;
}
