/*
 * Stand-in for the product's native CtVersion.dll (built as libCtVersion.so for DllImport("CtVersion.dll")),
 * written from its caller InterOpUtil (part 047): the build type follows the build number's last two
 * digits as InterOpUtil.BuildType describes them (00 release, 01-79 alpha, 81-89 beta, 80 and 99 release
 * candidate), and the label is the version's four numbers.
 */
#include <stdio.h>

int DllGetBuildType(int major, int minor, int revision, int build, int debug)
{
    int extra = build % 100;
    (void)major; (void)minor; (void)revision;
    if (debug) return 9;
    if (extra == 0) return 3;
    if (extra == 80 || extra == 99) return 2;
    if (extra >= 81 && extra <= 89) return 1;
    return 0;
}

void DllGetVersionLabel(int major, int minor, int revision, int build, int debug, char *label)
{
    sprintf(label, "%d.%d.%d.%d%s", major, minor, revision, build, debug ? " (debug)" : "");
}
