/*
 * Profile page with no behaviour beyond the base page initialisation.
 */
using UnityEngine;

namespace PeldeLix.Hub
{
    public class LoginPage : AbstractPage
    {
        public override string Name => "Profile";
    }
}
