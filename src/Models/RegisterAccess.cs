/*
 * Access levels the comms toolbar lists and stores in Probe.Access.
 */
namespace Manager.Models
{
    public enum RegisterAccess
    {
        User,
        Admin,
    }
}
