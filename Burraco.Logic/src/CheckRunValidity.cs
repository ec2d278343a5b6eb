/*
 * Flags that choose which run shapes to check; Both combines Group and Sequence.
 */
using System;

namespace Burraco.Logic
{
    [Flags]
    public enum CheckRunValidity
    {
        Group = 1,
        Sequence = 2,
        Both = 3,
    }
}
