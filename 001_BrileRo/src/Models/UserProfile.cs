/*
 * Groups a user's name and id, a list of login messages and a menu entry for the logged-in page.
 */
using System;
using System.Collections.Generic;

namespace BrileRo.Models
{
    public class UserProfile
    {
        public UserProfileInfo UserInfo { get; set; }
        public LoginMessageList LoginMessages { get; set; }
        public MobileMenu LoggedInMenuPage { get; set; }
    }

    /// <summary>
    /// Not named UserInfo, which would hide BrileRo.UserInfo inside BrileRo.Models.
    /// </summary>
    public class UserProfileInfo
    {
        public string Username { get; set; }
        public Guid Id { get; set; }
    }

    public class LoginMessageList
    {
        public bool MessagesFound { get; set; }
        public IList<LoginMessage> Messages { get; set; }
    }

    public class LoginMessage
    {
        /// <summary>
        /// The id that a LoginMessageViewed sends back as MessageId once this message has been
        /// shown.
        /// </summary>
        public Guid PageID { get; set; }
        public string MessageContent { get; set; }
    }
}
