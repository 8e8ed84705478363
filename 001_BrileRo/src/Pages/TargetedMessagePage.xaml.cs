/*
 * Hosts a targeted-message view as the page body. Depending on the constructor, the view starts
 * empty or is built from a message or from a message model.
 */
using System;
using BrileRo.ContentViews;
using BrileRo.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrileRo.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TargetedMessagePage : HeaderPage
    {
        public TargetedMessagePage() : base(new HeaderPageParms { ScrollEnabled = false })
        {
            InitializeComponent();

            HeaderPageContent = new TargetedMessageView();
        }

        /// <summary>
        /// This constructor and the next one call the base's parameterless constructor, so they do
        /// not pass the no-scroll header settings.
        /// </summary>
        public TargetedMessagePage(TargetedMessage messageDetail)
        {
            InitializeComponent();

            // A message whose ID is Guid.Empty counts as no message and gets the empty view.
            HeaderPageContent = messageDetail.ID == Guid.Empty ? new TargetedMessageView() : new TargetedMessageView(messageDetail);
        }

        public TargetedMessagePage(TargetedMessageModel messageModel)
        {
            InitializeComponent();

            HeaderPageContent = new TargetedMessageView(messageModel);
        }
    }
}
