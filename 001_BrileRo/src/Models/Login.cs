using System;

namespace BrileRo.Models
{
    /// <summary>
    /// The answer to a sign-in: the password in the portal's encrypted form, for a saved login,
    /// and the name to show for the user.
    /// </summary>
    public class LoginModel
    {
        public string EncryptedPassword { get; set; }
        public string DisplayName { get; set; }
    }

    public class LoginResult
    {
    }

    /// <summary>
    /// MessageId is the PageID of the login message that was shown.
    /// </summary>
    public class LoginMessageViewed
    {
        public Guid MessageId { get; set; }
    }
}
