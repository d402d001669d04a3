/*
 * Empty payload for UpdateGame callbacks. Success carries no data.
 */
using System;

namespace Combo
{
    [Serializable]
    public class UpdateGameResult : Serializable
    {
    }
}
