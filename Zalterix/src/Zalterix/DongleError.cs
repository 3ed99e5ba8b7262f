using System;

namespace Zalterix
{
    /// <summary>
    /// Return codes of the dongle control; 0 is success, any other code a failure.
    /// </summary>
    public enum DongleError : ushort
    {
        OK = 0
    }
}
