/*
 * Represents a blog entry with its author, priority, sequence, timestamps and comments, plus Guid
 * links to neighbouring entries. BlogComment holds each comment's text, author and creation time.
 */
using System;
using System.Collections.Generic;

namespace BrileRo.Models
{
    public class Blog
    {
        public Guid Id { get; set; }
        public Guid PortletID { get; set; }
        public int Sequence { get; set; }
        public string Headline { get; set; }
        public string Content { get; set; }
        public BlogPriority Priority { get; set; }
        public Person Author { get; set; }
        public bool CommentsEnabled { get; set; }
        public DateTime Created { get; set; }
        public DateTime LastModified { get; set; }
        public Guid PreviousEntry { get; set; }
        public Guid NextEntry { get; set; }
        /// <summary>
        /// Comments is an IEnumerable, so code using this type can enumerate the comments but
        /// cannot add to them through it.
        /// </summary>
        public IEnumerable<BlogComment> Comments { get; set; }
    }

    public class BlogComment
    {
        public string Comment { get; set; }
        public Person Author { get; set; }
        public DateTime Created { get; set; }
    }
}
