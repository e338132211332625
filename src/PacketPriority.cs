/*
 * Header byte values for the priority, stored in byte 1.
 */
namespace Elnolor.Sytera
{
    public enum PacketPriority
    {
        High = 0xF8,
        Low = 0xFB
    }
}
