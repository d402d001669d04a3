/*
 * Empty payload type for Quit callbacks. Success carries no data.
 */
using System;

namespace Combo
{
    [Serializable]
    public class QuitResult : Serializable
    {
    }
}
