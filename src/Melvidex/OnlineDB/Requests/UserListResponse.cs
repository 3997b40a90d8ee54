/*
 * JSON shape of the user list; it starts empty, so a failed fetch lists nobody.
 */
using System.Collections.Generic;

namespace Melvidex.OnlineDB.Requests
{
    public class UserListResponse
    {
        public List<string> users { get; set; } = new List<string>();
    }
}
