/*
 * Declares an internal class with no members, so it holds no state.
 */
using System.IO.Ports;

namespace elrodor
{
    class SpreadsheetGear
    {
    }
}
