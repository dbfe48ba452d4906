/*
 * Bluetooth connection modes; None is value zero, so it is the default.
 */
using UnityEngine;

namespace MelraRa.Bluetooth
{
    public enum BluetoothConnectionMode
    {
        None,
        Torlelix,
        TcpTunnel
    }
}
