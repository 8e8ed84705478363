using System;
using System.Collections.Generic;

namespace BrileRo.Models
{
    public class TargetedMessageModel
    {
        public IList<TargetedMessage> TargetedMessages { get; set; }
    }

    /// <summary>
    /// A text message (IsText, with Message as HTML) or an image message (Image, with Height and
    /// Width as numeric strings and FileHref as the link the image opens).
    /// </summary>
    public class TargetedMessage
    {
        public Guid ID { get; set; }
        public string Subject { get; set; }
        public bool IsAlert { get; set; }
        public bool IsText { get; set; }
        public string Message { get; set; }
        public TargetedMessageImage Image { get; set; }
        public string Height { get; set; }
        public string Width { get; set; }
        public string FileHref { get; set; }
    }

    /// <summary>
    /// Not named Image, which would clash with Xamarin.Forms.Image where both namespaces are
    /// imported.
    /// </summary>
    public class TargetedMessageImage
    {
        public string Path { get; set; }
    }
}
