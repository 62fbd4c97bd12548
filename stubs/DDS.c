/*
 * Stand-in for the dongle vendor's native DDS library, on a machine with no dongle attached.
 * That library is the licence authority, so this one always refuses: it never reports a
 * dongle or a valid product, whatever it is asked. It exports only what SMS reaches with no
 * dongle attached. Bools and enums arrive and leave as 4-byte ints.
 */
#include <stdlib.h>

void *CreateDDSClass(void)
{
    return malloc(1);
}

void DisposeDDSClass(void *pObject)
{
    free(pObject);
}

int CallGetAttachedCount(void *pObject, int bCheckUpdate, int bForceUpdate)
{
    return 0;
}

int CallIsProductValid(void *pObject, int pt, int nAppType)
{
    return 0;
}
