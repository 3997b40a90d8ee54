/*
 * Outcomes Send reports: success, a 401 refusal, no connection, or another failure status.
 */
namespace Melvidex.OnlineDB.Requests
{
    public enum ResponseType { Success, NAK, Offline, Error }
}
