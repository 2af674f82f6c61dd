namespace LormeDor.Front.Plugin.DeliveryStick.Models
{
    /// <summary>
    /// Where an act stands: saved on this terminal only, or sent to the server.
    /// </summary>
    public enum ActState
    {
        Saved,
        Sended
    }
}
