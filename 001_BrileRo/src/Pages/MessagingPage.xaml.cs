/*
 * Builds a header page whose content is a MessagingView, picking the view's constructor from the
 * argument: none, one message, or a list of messages.
 */
using BrileRo.ContentViews;
using BrileRo.Models;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrileRo.Pages
{
    public partial class MessagingPage : HeaderPage
    {
        public MessagingPage() : base(new HeaderPageParms() { ScrollEnabled = false }) {
            InitializeComponent();

            HeaderPageContent = new MessagingView();
        }
        /// <summary>
        /// Chains to the parameterless base constructor instead of passing ScrollEnabled = false.
        /// </summary>
        public MessagingPage(MsgMessage message) {
            InitializeComponent();

            // An empty MessageId gives the same blank view as the parameterless constructor; a
            // null message throws here.
            HeaderPageContent = message.MessageId == Guid.Empty ?
                                new MessagingView() : new MessagingView(message);
        }
        public MessagingPage(List<MsgMessage> messageList) : base(new HeaderPageParms() { ScrollEnabled = false }) {
            InitializeComponent();
            HeaderPageContent = new MessagingView(messageList);
        }
    }
}
