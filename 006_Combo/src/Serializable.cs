/*
 * Common base for every SDK payload. It adds nothing to _Core.Serializable.
 */
using System;

namespace Combo
{
    [Serializable]
    public abstract class Serializable : _Core.Serializable
    {
    }
}
