/*
 * Shows announcements by setting an AnnouncementView as the header page content, chosen by
 * constructor: default, one announcement, or a list. The default and list constructors pass
 * parameters that turn scrolling off, while the single-announcement one uses the base's
 * parameterless constructor.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using BrileRo.ContentViews;
using BrileRo.Models;

namespace BrileRo.Pages
{
    public partial class AnnouncementPage : HeaderPage
    {
        // Default constructor
        public AnnouncementPage() : 
            base(
                new HeaderPageParms
                {   ScrollEnabled = false
                }
               )
        {
            InitializeComponent();
            this.HeaderPageContent = new AnnouncementView();
        }

        // Display a single announcement
        public AnnouncementPage(Announcement announcement)
        {
            InitializeComponent();

            // An AnnId of Guid.Empty falls back to the default view, and a null announcement
            // throws here.
            this.HeaderPageContent = announcement.AnnId == Guid.Empty ? new AnnouncementView() : new AnnouncementView(announcement);
        }

        // Show the given list of announcements
        public AnnouncementPage(List<Announcement> announcementList) :
            base(
                new HeaderPageParms
                {   ScrollEnabled = false
                }
               )
        {
            InitializeComponent();
            HeaderPageContent = new AnnouncementView(announcementList);
        }
    }
}
