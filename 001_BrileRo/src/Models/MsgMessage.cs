/*
 * A message with its id, subject, author name, date and details, plus a flag for anonymity.
 */
using System;

namespace BrileRo.Models
{
    public class MsgMessage
    {
        public Guid MessageId { get; set; }
        public string Subject { get; set; }
        public string AuthorName { get; set; }
        public bool IsAnonymous { get; set; }
        public DateTime MessageDate { get; set; }
        public string Details { get; set; }
    }
}
