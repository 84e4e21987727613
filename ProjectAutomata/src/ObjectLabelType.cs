/*
 * Flag set over uint that selects which object label kinds apply. Values combine, so REGION
 * together with SHOP gives 1 + 16 = 17.
 */
using System;

namespace ProjectAutomata
{
    [Flags]
    [Serializable]
    public enum ObjectLabelType : uint
    {
        NONE = 0u,
        REGION = 1 << 0,
        RESOURCE = 1 << 1,
        BUILDING = 1 << 2,
        HEADQUARTER = 1 << 3,
        SHOP = 1 << 4,
        LOGISTICS = 1 << 5
    }
}
